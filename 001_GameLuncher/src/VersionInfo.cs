/*
 * The version label and package URL that LuncherForm shows and downloads.
 */
namespace GameLuncher
{
    public class VersionInfo
    {
        public string version;
        public string apkURL;
    }
}
