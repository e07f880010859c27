/*
 * Fixed names of the game and launcher, plus the folders, files and registry key built from them.
 * Every field is computed once, in declaration order, when the class is first used. The values
 * come from the SystemDrive, TMP and REMOTE_URL environment variables, so later changes to those
 * variables are not seen. Paths are joined with forward slashes.
 */
using System;

namespace GameLuncher
{
    public static class AppConst
    {
        //名称与卸载程序(002_Uninstall/src/App.cs)一致
        public static readonly string AppName = "上古封神";
        public static readonly string GameName = "sgfs";
        public static readonly string LuncherName = "sgfsol";
        public static readonly string UninstallExeName = "Uninstall.exe";
        public static readonly string AppSource = "client";

        /// <summary>
        /// With SystemDrive set to C: this gives C:/Games/sgfs/, and the trailing slash lets the
        /// fields below just append names.
        /// </summary>
        public static readonly string GameDir = Environment.GetEnvironmentVariable("SystemDrive") + "/Games/" + GameName + "/";
        public static readonly string LuncherExePath = GameDir + LuncherName + ".exe";
        public static readonly string UninstallExePath = GameDir + UninstallExeName;
        public static readonly string TempUninstallExe = Environment.GetEnvironmentVariable("TMP") + "/" + UninstallExeName;
        public static readonly string GameIniPath = GameDir + GameName + ".ini";
        public static readonly string GamePath = GameDir + GameName;
        public static readonly string ExeName = GameName + ".exe";
        public static readonly string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + GameName;
        public static readonly string RemoteURL = Environment.GetEnvironmentVariable("REMOTE_URL");
    }
}
