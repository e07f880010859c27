// Stand-in for the Windows shell's COM library (Interop.IWshRuntimeLibrary), which this machine lacks:
// the members that CreateShortcutOnDesktop calls; Save() writes the shortcut file with its fields as text.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string PathLink);
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    public class WshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
        }

        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }
        public string Arguments { get; set; }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fullName));
            File.WriteAllText(fullName, "TargetPath=" + TargetPath + "\nWorkingDirectory=" + WorkingDirectory
                + "\nWindowStyle=" + WindowStyle + "\nDescription=" + Description
                + "\nIconLocation=" + IconLocation + "\nArguments=" + Arguments + "\n");
        }
    }
}
