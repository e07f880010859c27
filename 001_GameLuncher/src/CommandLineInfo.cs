/*
 * A data holder for launch options with no logic; unset integers are zero and unset strings null.
 */
namespace GameLuncher
{
    public class CommandLineInfo
    {
        public int winid;
        public string token;
        public int tokenLogin;
        public string source;
        public string serverid;
        public string fcext;
        public string fileparam;
    }
}
