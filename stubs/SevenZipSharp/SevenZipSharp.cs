// Replacement of the SevenZipSharp library, which needs the Windows 7z.dll: the members that R7zHelper calls,
// doing the work with Debian's 7z program (package p7zip-full). 7z.dll beside this file is a placeholder.
using System.Diagnostics;
using System.IO;

namespace SevenZip
{
    public class SevenZipBase
    {
        /// <summary>
        /// Ignores the path it is given; in SevenZipSharp this call sets where the 7z library is
        /// loaded from.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
            // the 7z program needs no library
        }

        internal static void Run7z(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("7z", arguments + " -y -bd");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new IOException("7z " + arguments + " failed:\n" + output);
                }
            }
        }

        internal static string Quote(params string[] names)
        {
            return "\"" + string.Join("\" \"", names) + "\"";
        }
    }

    public class SevenZipCompressor : SevenZipBase
    {
        public bool ScanOnlyWritable { get; set; }

        public void CompressFiles(string archiveName, params string[] fileFullNames)
        {
            Run7z("a " + Quote(archiveName) + " " + Quote(fileFullNames));
        }

        public void CompressFilesEncrypted(string archiveName, string password, params string[] fileFullNames)
        {
            Run7z("a " + Quote("-p" + password) + " " + Quote(archiveName) + " " + Quote(fileFullNames));
        }
    }

    public class SevenZipExtractor : SevenZipBase
    {
        private readonly Stream archiveStream;

        public SevenZipExtractor(Stream archiveStream)
        {
            this.archiveStream = archiveStream;
        }

        public void ExtractArchive(string directory)
        {
            string archive = Path.GetTempFileName();
            try
            {
                using (FileStream file = File.Create(archive))
                {
                    archiveStream.CopyTo(file);
                }
                Run7z("x " + Quote("-o" + directory) + " " + Quote(archive));
            }
            finally
            {
                File.Delete(archive);
            }
        }
    }
}
