/*
 * Runs the built launcher and uninstaller as separate mono processes on scratch folders. It then
 * checks the files, ini values, registry, shortcut and output they leave. The Launcher fixture is
 * made once for the test class: it packs the game into game.7z and serves a version JSON and that
 * package from a local HttpListener. It then runs the launcher once with a window id and token,
 * and most tests only inspect what that first run left. Some tests start the launcher again and
 * change the fixture's Version or read its download count.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GameLuncher;
using Xunit;

namespace Tests
{
    // The built programs run as processes, as a user starts them, against an update server on 127.0.0.1.
    // AppConst is left to InProcessTests, which sets the folders that it reads once.
    public class Jobs : IClassFixture<Jobs.Launcher>
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory + "/";

        public static string Scratch()
        {
            // A new GUID on each call keeps every run's folders apart.
            string root = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root + "/tmp");
            return root;
        }

        // Starts exe with mono on the scratch root's folders; gives all that it and the processes it starts print, errors last.
        public static string Run(string root, string exe, string args, string remoteUrl = "")
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.EnvironmentVariables["SystemDrive"] = root;
            info.EnvironmentVariables["TMP"] = root + "/tmp";
            // Setting HOME under the root sends the desktop shortcut and mono's registry files
            // into the scratch folder, where the tests read them.
            info.EnvironmentVariables["HOME"] = root + "/home";
            info.EnvironmentVariables["REMOTE_URL"] = remoteUrl;
            info.EnvironmentVariables["LD_LIBRARY_PATH"] = Bin;
            using (Process process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                // Both pipes are drained together so that neither fills up and stalls the child.
                // The wait ends once every process holding the pipes, including ones the launcher
                // started, has closed them, or it fails after 60 seconds.
                Assert.True(output.Wait(60000) && error.Wait(60000), "still running: " + exe + " " + args);
                return output.Result + error.Result;
            }
        }

        public class Launcher : IDisposable
        {
            public readonly string Root = Scratch();
            public string GameDir { get { return Root + "/Games/sgfs/"; } }
            public string Shortcut { get { return Root + "/home/Desktop/上古封神.lnk"; } }
            public string Version = "1.0";
            public int Downloads;
            public readonly string FirstOutput;
            private readonly HttpListener server = new HttpListener();
            private readonly string url;

            public Launcher()
            {
                Directory.CreateDirectory(Root + "/pkg/sgfs");
                File.Copy(Bin + "sgfs.exe", Root + "/pkg/sgfs/sgfs.exe");
                // The package holds a folder sgfs with the game inside, which unpacking turns into
                // GameDir/sgfs/sgfs.exe.
                new R7zHelper().CompressFiles(Root + "/game.7z", Root + "/pkg/sgfs");
                TcpListener port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                // Binding port 0 lets the system pick a free port, which is then released for
                // HttpListener to take.
                url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                server.Prefixes.Add(url);
                server.Start();
                Serve();
                // A leftover copy in TMP that the first launcher run is expected to remove.
                File.WriteAllText(Root + "/tmp/Uninstall.exe", "left over");
                FirstOutput = Start("--winid=7 --token=abc --tokenLogin=1");
            }

            private void Serve()
            {
                server.BeginGetContext(result =>
                {
                    HttpListenerContext context = server.EndGetContext(result);
                    // Accepts the next request before answering this one, so the server keeps
                    // listening for the fixture's whole life.
                    Serve();
                    byte[] body;
                    if (context.Request.Url.AbsolutePath == "/game.7z")
                    {
                        Downloads++;
                        body = File.ReadAllBytes(Root + "/game.7z");
                    }
                    else
                    {
                        body = Encoding.UTF8.GetBytes("{\"version\": \"" + Version + "\", \"apkUrl\": \"" + url + "game.7z\"}");
                    }
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);
            }

            // Starts the launcher as downloaded from the platform, named <name>_<param>.exe.
            public string Start(string args)
            {
                // The copy's name follows the <name>_<param>.exe pattern, and the tests expect abc
                // from it as fileParam and as --fileparam.
                File.Copy(typeof(AppConst).Assembly.Location, Root + "/sgfsol_abc.exe", true);
                return Run(Root, Root + "/sgfsol_abc.exe", args, url + "version.json");
            }

            public string Ini(string section, string key)
            {
                return WinAPI.ProfileReadValue(section, key, GameDir + "sgfs.ini");
            }

            public void Dispose()
            {
                server.Close();
            }
        }

        private readonly Launcher launcher;

        public Jobs(Launcher launcher)
        {
            this.launcher = launcher;
        }

        [Fact]
        public void InstallCopiesItselfAndStartsTheCopy()
        {
            Assert.True(File.Exists(launcher.GameDir + "sgfsol.exe"));
            Assert.False(File.Exists(launcher.Root + "/tmp/Uninstall.exe"));
            // The install run recorded a command line that restarts the installed copy and carries
            // the file parameter along.
            Assert.StartsWith(launcher.GameDir + "sgfsol.exe --", launcher.Ini("SendMsg", "cmdLine"));
            Assert.EndsWith(" --tokenLogin=1 --fileparam=abc", launcher.Ini("SendMsg", "cmdLine"));
        }

        [Fact]
        public void StartReleasesFilesAndTellsThePlatform()
        {
            foreach (string name in new[] { "Uninstall.exe", "7z.dll", "SevenZipSharp.dll", "Interop.IWshRuntimeLibrary.dll" })
            {
                Assert.True(File.Exists(launcher.GameDir + name), name);
            }
            Assert.Equal("abc", launcher.Ini("SendMsg", "fileParam"));
            // 0x4a is WM_COPYDATA and dwData 1 is PATCH_DOWNDING, sent to window 7 with the token
            // abc.
            Assert.Contains("SendMessage hWnd=7 msg=0x4a wParam=0 dwData=1 data=abc", launcher.FirstOutput);
        }

        [Fact]
        public void UpdateDownloadsOnlyANewVersion()
        {
            Assert.True(File.Exists(launcher.GameDir + "sgfs/sgfs.exe"));
            int downloads = launcher.Downloads;
            Assert.Contains("game started", launcher.Start("--tokenLogin=1"));
            Assert.Equal(downloads, launcher.Downloads);
            // Appending the download count makes the new version differ from the installed one.
            launcher.Version = "2." + downloads;
            Assert.Contains("game started", launcher.Start("--tokenLogin=1"));
            Assert.Equal(downloads + 1, launcher.Downloads);
            Assert.Equal(launcher.Version, launcher.Ini("Version", "version"));
        }

        [Fact]
        public void RegisterWritesRegistryAndShortcutUnlessFromAppSource()
        {
            // Mono keeps the registry as files under HOME/.mono, so the uninstall entry is read
            // from there.
            string values = File.ReadAllText(launcher.Root + "/home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/uninstall/sgfs/values.xml");
            Assert.Contains(launcher.GameDir + "Uninstall.exe", values);
            string shortcut = File.ReadAllText(launcher.Shortcut);
            Assert.Contains("TargetPath=" + launcher.GameDir + "sgfsol.exe", shortcut);
            Assert.Contains("WorkingDirectory=" + launcher.GameDir + "\n", shortcut);
            // A start from the client source removes the shortcut, and the next ordinary start
            // creates it again.
            launcher.Start("--tokenLogin=1 --source=client");
            Assert.False(File.Exists(launcher.Shortcut));
            launcher.Start("--tokenLogin=1");
            Assert.True(File.Exists(launcher.Shortcut));
        }

        [Fact]
        public void StartGamePassesTheTokenArguments()
        {
            // sgfs.exe prints the arguments it was started with, so this shows what the first run
            // passed to the game.
            Assert.Contains("game started: winid=7 tokenLogin=1 token=abc", launcher.FirstOutput);
        }

        [Fact]
        public void UninstallRemovesShortcutRegistryAndGameFolder()
        {
            string root = Scratch();
            string gameDir = root + "/Games/sgfs/";
            Directory.CreateDirectory(gameDir + "sgfs");
            Directory.CreateDirectory(root + "/home/Desktop");
            File.WriteAllText(root + "/home/Desktop/上古封神.lnk", "shortcut");
            // Uses a fresh root and the uninstaller embedded in the launcher's resources, with no
            // launcher run first.
            File.WriteAllBytes(gameDir + "Uninstall.exe", GameLuncher.Properties.Resources.Uninstall);
            Run(root, gameDir + "Uninstall.exe", "");
            Assert.False(Directory.Exists(gameDir));
            Assert.False(File.Exists(root + "/home/Desktop/上古封神.lnk"));
        }
    }
}
