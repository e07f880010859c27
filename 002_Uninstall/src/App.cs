/*
 * Uninstalls a game for the current user. It refuses to run while the launcher or game process is
 * alive, then copies its own executable into the TMP folder and hands off to that copy. The copy
 * recognizes itself by its command-line path and does the deletion: the desktop shortcut, the
 * per-user uninstall and settings registry keys, the shell MuiCache entries for the game
 * executables, and then the LocalLow data folder and the game directory. Every step builds its
 * paths from the shared constants and properties below, so changing a name moves every location
 * derived from it.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Uninstall
{
    internal static class App
    {
        public static readonly string CompanyName = "LanvetorCompanyFlash";
        public static readonly string AppName = "上古封神";
        public static readonly string GameName = "sgfs";
        /// <summary>
        /// With SystemDrive "C:" this yields "C:/Games/sgfs", with a forward slash.
        /// DeleteShellRegistryKey later appends a backslash part to this exact string to build
        /// registry value names.
        /// </summary>
        public static readonly string GameDir = Environment.GetEnvironmentVariable("SystemDrive") + "/Games/" + GameName;
        public static readonly string UninstallExeName = "Uninstall.exe";
        public static readonly string LuncherName = "sgfsol";
        public static readonly string UninstallName = "Uninstall";


        public static string GameLogPath = Environment.GetEnvironmentVariable("TMP") + @"\log.txt";

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        public static string LuncherRegistryPath
        {
            get
            {
                // This is the per-user uninstall entry under HKEY_CURRENT_USER, keyed by GameName.
                return @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + GameName;
            }
        }

        public static string GameRegistryPath
        {
            get
            {
                return @"Software\" + CompanyName + @"\" + AppName;
            }
        }

        public static string GameLocalLow
        {
            get
            {
                string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Replace(@"Roaming", "");
                return dir + @"LocalLow\" + CompanyName + @"\" + AppName;
            }
        }

        public static string TempUninstallExe
        {
            get
            {
                // This is the copy that APP launches and then compares against argv[0] to detect
                // the second stage.
                return Environment.GetEnvironmentVariable("TMP") + "/" + UninstallExeName;
            }
        }

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Process names are matched without the ".exe" extension. Both message-box buttons
            // lead to the same return.
            if (IsRunning(LuncherName) || IsRunning(GameName))
            {
                MessageBox.Show("请先退出游戏", "警告", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                return;
            }
            APP();
        }

        public static bool IsRunning(String exeName)
        {
            bool result = false;
            Process[] processList = Process.GetProcessesByName(exeName);
            if (processList.Length > 0)
            {
                result = true;
            }
            return result;
        }

        private static void APP()
        {
            // An existing copy is reused unchanged, because File.Copy without overwrite would
            // throw if the file is already there.
            if (!File.Exists(TempUninstallExe))
            {
                File.Copy(Assembly.GetEntryAssembly().Location, TempUninstallExe);
            }
            // A plain string comparison decides the stage: it must equal TempUninstallExe
            // character for character.
            if (Environment.GetCommandLineArgs()[0] == TempUninstallExe)
            {
                RunApp();
            }
            else
            {
                StartApp();
            }
        }

        private static void StartApp()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(TempUninstallExe);
            startInfo.WorkingDirectory = Environment.GetEnvironmentVariable("TMP");
            Process.Start(startInfo);
            // The first stage exits at once without waiting for the copy to finish.
            Environment.Exit(0);
        }

        private static void RunApp()
        {
            // The steps run in order, and any exception stops the steps after it.
            DeleteShortcut();
            DeleteRegistry();
            DeleteDir(GameLocalLow);
            DeleteDir(GameDir);
        }

        private static void DeleteShortcut()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/" + AppName + ".lnk";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static void DeleteRegistry()
        {
            // The key is opened only to test that it exists, because DeleteSubKeyTree throws on a
            // missing key.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(LuncherRegistryPath, true);
            if (regKey != null)
            {
                regKey.Close();
                Registry.CurrentUser.DeleteSubKeyTree(LuncherRegistryPath);
            }
            regKey = Registry.CurrentUser.OpenSubKey(GameRegistryPath, true);
            if (regKey != null)
            {
                regKey.Close();
                Registry.CurrentUser.DeleteSubKeyTree(GameRegistryPath);
            }

            RegistryKey MuiCacheKey = Registry.ClassesRoot.OpenSubKey(@"Local Settings\Software\Microsoft\Windows\Shell\MuiCache", true);
            if (MuiCacheKey != null)
            {
                DeleteShellRegistryKey(MuiCacheKey, LuncherName);
                // For GameName "sgfs" this targets values such as
                // "C:/Games/sgfs\sgfs\sgfs.exe.FriendlyAppName".
                DeleteShellRegistryKey(MuiCacheKey, GameName + "\\" + GameName);
                DeleteShellRegistryKey(MuiCacheKey, UninstallName);
                MuiCacheKey.Close();
            }
            Registry.CurrentUser.Close();
        }

        public static void DeleteDir(string srcPath)
        {
            // A missing directory returns quietly. Recursive delete errors reach the caller.
            if (!Directory.Exists(srcPath)) return;
            try
            {
                Directory.Delete(srcPath, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static void DeleteShellRegistryKey(RegistryKey registryKey, string keyName)
        {
            string regName = GameDir + @"\" + keyName + @".exe.FriendlyAppName";
            // DeleteValue throws on a missing value, so each name is checked first.
            if (IsRegistryKey(registryKey, regName))
            {
                registryKey.DeleteValue(regName);
            }
            regName = GameDir + @"\" + keyName + @".exe.ApplicationCompany";
            if (IsRegistryKey(registryKey, regName))
            {
                registryKey.DeleteValue(regName);
            }
        }

        private static bool IsRegistryKey(RegistryKey registryKey, string keyName)
        {
            // This scans all value names with an exact, case-sensitive == comparison.
            string[] regKeys = registryKey.GetValueNames();
            foreach (string key in regKeys)
            {
                if (key == keyName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
