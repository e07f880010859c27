/*
 * Runs launcher classes inside the test process against a scratch folder and counts the warning
 * dialogs each action raises. The static constructor points SystemDrive, TMP and REMOTE_URL at the
 * scratch root before any test touches AppConst, whose paths are fixed on first use. The tests
 * share those folders and App's static fields, so parallel runs are turned off.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GameLuncher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The launcher's code run inside the test process, on scratch folders set before AppConst reads them once:
    // only test methods, run after this constructor, touch AppConst.
    public class InProcessTests
    {
        static InProcessTests()
        {
            string root = Jobs.Scratch();
            Environment.SetEnvironmentVariable("SystemDrive", root);
            Environment.SetEnvironmentVariable("TMP", root + "/tmp");
            // Port 1 on loopback refuses connections, so the version request fails and RunApp
            // warns.
            Environment.SetEnvironmentVariable("REMOTE_URL", "http://127.0.0.1:1/version.json");
            Directory.CreateDirectory(root + "/Games/sgfs/sgfs");
        }

        // Closes each warning dialog that shows while action runs; gives how many showed.
        static int Warnings(Action action)
        {
            int shown = 0;
            // A Windows Forms timer ticks from the message loop, so it keeps firing while a modal
            // dialog or Application.Run inside action pumps messages.
            using (Timer timer = new Timer())
            {
                timer.Interval = 200;
                timer.Tick += (s, e) =>
                {
                    // Matches by caption: 警告 is the caption the launcher's MessageBox.Show calls
                    // use.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "警告");
                    if (dialog != null)
                    {
                        shown++;
                        dialog.Close();
                    }
                };
                timer.Start();
                action();
                Application.DoEvents(); // takes the quit that App.StartGame posts
            }
            return shown;
        }

        [Fact]
        public void NoServerShowsWarning()
        {
            MethodInfo runApp = typeof(App).GetMethod("RunApp", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(1, Warnings(() => runApp.Invoke(null, null)));
        }

        [Fact]
        public void LoginStartsGameWithAccount()
        {
            // Overwrites the file, so this test works whether or not MissingGameExeShowsWarning
            // has already deleted the game.
            File.Copy(Jobs.Bin + "sgfs.exe", AppConst.GamePath + "/" + AppConst.ExeName, true);
            LoginForm form = new LoginForm();
            form.Show();
            TextBox[] boxes = form.Controls.OfType<TextBox>().ToArray();
            Button login = form.Controls.OfType<Button>().Single();
            // The first click, with both boxes still empty, must stop at the account warning.
            Assert.Equal(1, Warnings(login.PerformClick));
            boxes[0].Text = "tester";
            boxes[1].Text = "pw";
            Assert.Equal(0, Warnings(login.PerformClick));
            // The expected text shows StartGame appending winid and tokenLogin after the login
            // values; both are zero here because nothing set them.
            Assert.Equal("account=tester password=pw winid=0 tokenLogin=0", WinAPI.ProfileReadValue("SendMsg", "start", AppConst.GameIniPath));
        }

        [Fact]
        public void MissingGameExeShowsWarning()
        {
            // File.Delete does not throw when the file is already gone, so the order in which
            // tests run does not matter.
            File.Delete(AppConst.GamePath + "/" + AppConst.ExeName);
            Assert.Equal(1, Warnings(() => App.StartGame()));
        }

        [Fact]
        public void FailedDownloadOrUnpackShowsWarning()
        {
            App.versionInfo = new VersionInfo { version = "1", apkURL = "http://127.0.0.1:1/game.7z" };
            // The package request goes to port 1, so the download fails and the form closes, which
            // ends Application.Run.
            Assert.Equal(1, Warnings(() => Application.Run(new LuncherForm())));
            Directory.CreateDirectory(AppConst.GameDir + "bad");
            File.WriteAllText(AppConst.GameDir + "bad/game.7z", "not an archive");
            // A file URI makes WebClient copy the local non-archive, so the download succeeds and
            // the unpack step is what fails.
            App.versionInfo.apkURL = new Uri(AppConst.GameDir + "bad/game.7z").AbsoluteUri;
            App.commandInfo.tokenLogin = 1; // a launcher that went on would start the game, not a login form
            int shown = Warnings(() => Application.Run(new LuncherForm()));
            App.commandInfo.tokenLogin = 0;
            Assert.Equal(1, shown);
            // No version is recorded in the ini after the failed unpack.
            Assert.Equal("", WinAPI.ProfileReadValue("Version", "version", AppConst.GameIniPath));
        }

        [Fact]
        public void IniReadsAndWritesLikeWindows()
        {
            string ini = AppConst.GameDir + "rules.ini";
            Assert.Equal("", WinAPI.ProfileReadValue("Version", "version", ini));
            WinAPI.ProfileWriteValue("Version", "apkURL", "a", ini);
            WinAPI.ProfileWriteValue("Other", "apkUrl", "b", ini);
            WinAPI.ProfileWriteValue("version", "APKurl", "c", ini);
            // Section and key names match regardless of case, so the third write replaced the
            // first, while a different section keeps its own value.
            Assert.Equal("c", WinAPI.ProfileReadValue("VERSION", "apkUrl", ini));
            Assert.Equal("b", WinAPI.ProfileReadValue("Other", "apkUrl", ini));
            Assert.Equal("", WinAPI.ProfileReadValue("Version", "version", ini));
        }

        [Fact]
        public void ArchivesRoundTripAndPasswordProtects()
        {
            string dir = AppConst.GameDir + "7z/";
            Directory.CreateDirectory(dir + "in");
            File.WriteAllText(dir + "in/a.txt", "content");
            R7zHelper helper = new R7zHelper();
            Assert.True(helper.CompressFiles(dir + "plain.7z", dir + "in/a.txt"));
            Assert.True(helper.CompressFilesEncrypted(dir + "secret.7z", "pw", dir + "in/a.txt"));
            Assert.True(helper.Decompression(dir + "plain.7z", dir + "plain"));
            // Without a password the encrypted archive does not extract, and no file is left
            // behind.
            Assert.False(helper.Decompression(dir + "secret.7z", dir + "secret"));
            Assert.Equal("content", File.ReadAllText(dir + "plain/a.txt"));
            Assert.False(File.Exists(dir + "secret/a.txt"));
        }
    }
}
