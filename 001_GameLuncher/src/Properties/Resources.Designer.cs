namespace GameLuncher.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan = new global::System.Resources.ResourceManager("GameLuncher.Properties.Resources", typeof(Resources).Assembly);

        internal static byte[] Uninstall
        {
            get { return (byte[])resourceMan.GetObject("Uninstall"); }
        }

        internal static byte[] _7z
        {
            get { return (byte[])resourceMan.GetObject("_7z"); }
        }

        internal static byte[] SevenZipSharp
        {
            get { return (byte[])resourceMan.GetObject("SevenZipSharp"); }
        }

        internal static byte[] Interop_IWshRuntimeLibrary
        {
            get { return (byte[])resourceMan.GetObject("Interop_IWshRuntimeLibrary"); }
        }
    }
}
