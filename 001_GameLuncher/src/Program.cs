/*
 * A self-installing game launcher. On a first run it copies its own executable into the game
 * folder, then restarts from that copy, forwarding name=value arguments and a suffix taken from
 * its file name. When run as the installed copy, it unpacks bundled files, fetches a remote JSON
 * config and parses options into the shared commandInfo. It then compares the remote version with
 * the game INI: a mismatch opens LuncherForm, otherwise RunLogin records the install and shows
 * LoginForm or starts the game. GetRemoteCfg must set versionInfo before anything reads it, and
 * R7zHelper wraps 7-Zip archiving.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

namespace GameLuncher
{
    static class App
    {
        /// <summary>
        /// Set only by GetRemoteCfg; when the remote config is missing or invalid it stays null,
        /// and RunApp returns before anything reads it.
        /// </summary>
        public static VersionInfo versionInfo = null;
        /// <summary>
        /// Shared options filled by SetCommandInfo, then read when initialising MsgHandler,
        /// building game arguments and deciding on the desktop shortcut.
        /// </summary>
        public static CommandLineInfo commandInfo = new CommandLineInfo();

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            APP();
           
        }

        static void APP()
        {
            // These install steps run on every launch; the folder and the launcher copy are
            // created only when absent, so existing files are never overwritten.
            if (!Directory.Exists(AppConst.GameDir)) {
                Directory.CreateDirectory(AppConst.GameDir);
            }
            if (!File.Exists(AppConst.LuncherExePath)) {
                File.Copy(Assembly.GetEntryAssembly().Location, AppConst.LuncherExePath);
            }
            // A leftover temporary uninstaller is removed at start-up if one exists.
            if (File.Exists(AppConst.TempUninstallExe)) {
                File.Delete(AppConst.TempUninstallExe);
            }

            // Element 0 is the path this process was started with; an exact string match with the
            // installed launcher path takes the installed branch, and anything else relaunches
            // through that copy.
            if (Environment.GetCommandLineArgs()[0] == AppConst.LuncherExePath)
            {
                RunApp();
            }
            else {
                StartApp();
            }
        }

        static void StartApp()
        {
        
            string[] args = Environment.GetCommandLineArgs();

            String commandLine = "";

            for (int i = 0; i < args.Length; i++)
            {
                // Only arguments containing '=' are forwarded. For example, '--token=abc foo'
                // forwards ' --token=abc' and drops 'foo'.
                string[] arg = args[i].Split('=');

                if (arg.Length > 1) {
                    commandLine = commandLine + " " + args[i];
                }
                
            }
            String fileParam = "";
            // The text after the first underscore of the launcher's file name becomes --fileparam.
            // For example, Setup_abc.exe gives 'abc', Setup_abc_def.exe also gives 'abc', and a
            // name without '_' adds nothing.
            string fileName = Path.GetFileNameWithoutExtension(args[0]);
            if (!string.IsNullOrEmpty(fileName))
            {
                string[] nameParts = fileName.Split('_');
                if (nameParts.Length > 1) {
                    fileParam = nameParts[1].Replace(".exe", "");
                }

            }
            if (!string.IsNullOrEmpty(fileParam)) {
                commandLine = commandLine + " --fileparam=" + fileParam;
            }

            // The installed copy is started without waiting; this process then falls out of Main
            // and exits.
            ProcessStartInfo startInfo = new ProcessStartInfo(AppConst.LuncherExePath);
            startInfo.Arguments = commandLine;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            Process.Start(startInfo);
        }
    

        static void RunApp()
        {
            // The bundled uninstaller and libraries are written to disk before the later steps
            // that load the shortcut interop or 7z libraries.
            ReleaseDLL();

            // Without a valid remote config the launcher stops here, after showing its warning
            // box.
            if (!GetRemoteCfg())
            {
                return;
            }

            SetCommandInfo();

            // Any difference between the local INI version and the remote one sends the user to
            // the download form; otherwise the launcher goes straight to login or game start.
            if (IsNeedDownload())
            {
                Application.Run(new LuncherForm());
            }
            else {
                RunLogin();
            }
        }

        public static void RunLogin()
        {
            // Install records are written first, using the remote version already fetched.
            _OnStartLogin();
            // A tokenLogin of 0 shows the login form; any other value starts the game at once with
            // the command-line token.
            if (commandInfo.tokenLogin == 0)
            {
                Application.Run(new LoginForm());
            }
            else
            {
    
                StartGame();
            }
        }

        private static bool GetRemoteCfg() {

       
            // The config must be a JSON object with 'version' and 'apkUrl'; both values are stored
            // via ToString, so non-string JSON values are accepted too.
            string result = HttpUtil.SendRequestByGet(AppConst.RemoteURL);
            if (string.IsNullOrEmpty(result))
            {
                MessageBox.Show("远程配置为空\n" + AppConst.RemoteURL, "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return false;
            }
            var dict = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            if (dict == null || !dict.ContainsKey("version") || !dict.ContainsKey("apkUrl"))
            {
                MessageBox.Show("远程配置无效\n" + AppConst.RemoteURL, "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return false;
            }

            versionInfo = new VersionInfo();
            versionInfo.version = dict["version"].ToString();
            versionInfo.apkURL = dict["apkUrl"].ToString();

            return true;
        
        }

        private static VersionInfo GetLocalCfg() {
            VersionInfo version = new VersionInfo();
            // Fields are read only when the INI exists, and ProfileReadValue returns an empty
            // string for a missing key.
            if (File.Exists(AppConst.GameIniPath))
            {
                version.version = WinAPI.ProfileReadValue("Version", "version", AppConst.GameIniPath);
                version.apkURL = WinAPI.ProfileReadValue("Version", "apkUrl", AppConst.GameIniPath);
            }

            return version;
        }

        private static void SaveRemoteCfg()
        {
            // Nothing is saved unless GetRemoteCfg succeeded; the version written here is what the
            // next launch compares against.
            if (versionInfo != null)
            {
                WinAPI.ProfileWriteValue("Version", "version", versionInfo.version, AppConst.GameIniPath);
                WinAPI.ProfileWriteValue("Version", "apkURL", versionInfo.apkURL, AppConst.GameIniPath);
            }
        }

        private static bool IsNeedDownload() {

            VersionInfo localVersion = GetLocalCfg();

            // A plain string comparison, so '1.0' and '1.0.0' count as different and trigger a
            // download.
            return localVersion.version != versionInfo.version;
        }

        private static void SetCommandInfo()
        {
            // The full raw command line is recorded in the INI under SendMsg/cmdLine.
            WinAPI.ProfileWriteValue("SendMsg", "cmdLine", Environment.CommandLine, AppConst.GameIniPath);

            string fileparam = string.Empty;

            string[] Args = Environment.GetCommandLineArgs();
            // Each option is matched by prefix, and its value is the text after that prefix; a
            // repeated option keeps its last value. --winid and --tokenLogin go through int.Parse,
            // which throws on non-numeric text.
            for (int i = 0; i < Args.Length; i++)
            {
                if (Args[i].StartsWith("--winid=")) {
                    commandInfo.winid = int.Parse(Args[i].Replace("--winid=",""));
                }
                else if(Args[i].StartsWith("--token=")){
                    commandInfo.token = Args[i].Replace("--token=", "");
                }
                else if (Args[i].StartsWith("--tokenLogin=")) {
                    commandInfo.tokenLogin = int.Parse(Args[i].Replace("--tokenLogin=", ""));
                }
                else if (Args[i].StartsWith("--source="))
                {
                    commandInfo.source = Args[i].Replace("--source=", "");
                }

                else if (Args[i].StartsWith("--serverid=")) {
                    commandInfo.serverid = Args[i].Replace("--serverid=", "");
                }
                else if (Args[i].StartsWith("--fcext=")) {
                    commandInfo.fcext = Args[i].Replace("--fcext=", "");
                }
                else if (Args[i].StartsWith("--fileparam=")) {
                    fileparam = Args[i].Replace("--fileparam=", "");
                }
            }
            // A fileparam given on the command line is saved to the INI; when none is given, the
            // value saved by an earlier run is reused.
            if (string.IsNullOrEmpty(fileparam))
            {
                fileparam = WinAPI.ProfileReadValue("SendMsg", "fileParam", AppConst.GameIniPath);
            }

            if (!string.IsNullOrEmpty(fileparam))
            {
                WinAPI.ProfileWriteValue("SendMsg", "fileParam", fileparam, AppConst.GameIniPath);
                commandInfo.fileparam = fileparam;
            }
         
            // MsgHandler must get the parsed window id and token before the first message is sent.
            MsgHandler.Instance().Init(commandInfo.winid, commandInfo.token);
            MsgHandler.Instance().SendMsg(MsgHandler.SendMsgType.PATCH_DOWNDING);
        }

        public static void StartGame(string arg = "")
        {
            StartGameExe(arg);
            // Exit follows the process start so that any message loop that is running, such as a
            // form's, ends once the game is launched.
            Application.Exit();
        }

        private static void StartGameExe(string arg)
        {
            string exePath = AppConst.GamePath + "/" + AppConst.ExeName;
            if (!File.Exists(exePath)) {
                MessageBox.Show("游戏Exe文件不存在\n" + exePath, "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            // Example: arg '' with winid 5 and tokenLogin 1 gives ' winid=5 tokenLogin=1'; token
            // and fcext are appended only when non-empty, and the final string is also recorded
            // under SendMsg/start.
            string argument = arg + " winid=" + commandInfo.winid.ToString() + " tokenLogin=" + commandInfo.tokenLogin.ToString();
            if (!string.IsNullOrEmpty(commandInfo.token)) {
                argument = argument + " token=" + commandInfo.token;
            }
            if (!string.IsNullOrEmpty(commandInfo.fcext))
            {
                argument = argument + " fcext=" + commandInfo.fcext;
            }

            startInfo.Arguments = argument;
            WinAPI.ProfileWriteValue("SendMsg", "start", startInfo.Arguments, AppConst.GameIniPath);
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            Process.Start(startInfo);
        }

        static void _OnStartLogin() {


            SaveRemoteCfg();

            CreateRegistry();
            CreateShortcutOnDesktop();

        }

        private static void CreateRegistry() {
            // Creates or opens the key under HKEY_CURRENT_USER; it must exist before
            // SetRegistryValue opens it for writing the uninstall display fields.
            CreateRegistryPath(AppConst.RegistryPath);

            SetRegistryValue(AppConst.RegistryPath, "DisplayIcon", AppConst.LuncherExePath);
            SetRegistryValue(AppConst.RegistryPath, "UninstallString", AppConst.UninstallExePath);
            SetRegistryValue(AppConst.RegistryPath, "DisplayName", AppConst.AppName);
            SetRegistryValue(AppConst.RegistryPath, "DisplayVersion", versionInfo.version);
        }


        static void CreateRegistryPath(string path)
        {
            Registry.CurrentUser.CreateSubKey(path).Close();
            Registry.CurrentUser.Close();
        }

        static void SetRegistryValue(string path, string key, string value)
        {
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(path, true);
            subKey.SetValue(key, value);
            subKey.Close();
            Registry.CurrentUser.Close();
        }

        static void CreateShortcutOnDesktop() {
            // Any existing shortcut is deleted first, so when source equals AppSource the launch
            // leaves no shortcut at all.
            string shortcutPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/" + AppConst.AppName + ".lnk";
            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }
            if (commandInfo.source == AppConst.AppSource)
            {
                return;
            }
            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
            // Targets the installed launcher with no arguments, so a shortcut launch takes the
            // installed branch and carries no token options.
            IWshRuntimeLibrary.WshShortcut shortcut = (IWshRuntimeLibrary.WshShortcut)shell.CreateShortcut(shortcutPath); shortcut.TargetPath = AppConst.LuncherExePath;
            shortcut.WorkingDirectory = AppConst.GameDir;
            shortcut.WindowStyle = 1;
            shortcut.Description = AppConst.AppName;
            shortcut.IconLocation = AppConst.LuncherExePath;
            shortcut.Arguments = "";

            shortcut.Save();
        }

        /// <summary>
        /// Writes the embedded uninstaller and libraries into the game folder; each file is written
        /// only when missing.
        /// </summary>
        static void ReleaseDLL() {
            //释放卸载程序
            ReleaseFile(GameLuncher.Properties.Resources.Uninstall, AppConst.GameDir + "Uninstall.exe");

            //释放Dll
            ReleaseFile(GameLuncher.Properties.Resources._7z, AppConst.GameDir + "7z.dll");
            ReleaseFile(GameLuncher.Properties.Resources.SevenZipSharp, AppConst.GameDir + "SevenZipSharp.dll");
            ReleaseFile(GameLuncher.Properties.Resources.Interop_IWshRuntimeLibrary, AppConst.GameDir + "Interop.IWshRuntimeLibrary.dll");
        }

        static void ReleaseFile(byte[] file, string path) {
            // An existing file is kept as is, even if its contents differ from the embedded bytes.
            if (File.Exists(path)) {
                return;
            }
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                fs.Write(file, 0, file.Length);
            }
               
        }
    }
    /// <summary>
    /// Each method reports success as a bool and swallows exceptions instead of passing them on.
    /// </summary>
    public class R7zHelper
    {
        public R7zHelper()
        {
           
            // The native 7z.dll is loaded from the application's base folder, so it must be
            // present there before any compressor or extractor is created.
            SevenZip.SevenZipBase.SetLibraryPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.dll"));

        }

        public bool CompressFiles(string targetName, params string[] files)
        {
            try
            {
                SevenZip.SevenZipCompressor scc = new SevenZip.SevenZipCompressor();
                scc.ScanOnlyWritable = true;
                scc.CompressFiles(targetName, files);
                return true;
            }
            catch (System.Exception)
            {


            }
            return false;
        }

        public bool CompressFilesEncrypted(string targetName, string password, params string[] files)
        {
            try
            {
                SevenZip.SevenZipCompressor scc = new SevenZip.SevenZipCompressor();
                scc.ScanOnlyWritable = true;
                scc.CompressFilesEncrypted(targetName, password, files);
                return true;
            }
            catch (System.Exception)
            {


            }
            return false;
        }

        /// <summary>
        /// 压缩文件解压器
        /// </summary>
        public bool Decompression(string CompressFile, string targetAddress)
        {
            try
            {
                //压缩文件采用FileStream模式打开
                using (FileStream fileStream = new FileStream(CompressFile, FileMode.Open, FileAccess.Read))
                {
                    // The archive is read from the open stream and extracted under targetAddress;
                    // any exception, for example a missing archive, returns false.
                    SevenZip.SevenZipExtractor ext = new SevenZip.SevenZipExtractor(fileStream);
                    ext.ExtractArchive(targetAddress);
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

    }
}
