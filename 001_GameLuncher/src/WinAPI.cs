/*
 * Thin wrappers over the Win32 private profile functions that read and write INI values by section
 * and key.
 */
using System.Text;
using System.Runtime.InteropServices;
using System;

namespace GameLuncher
{
	public static class WinAPI
	{
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
        string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
        string key, string def, StringBuilder retVal,
        int size, string filePath);



        /*********  写INI文件  **********/

        public static void ProfileWriteValue(string section, string key, string value, string path)
        {
            WritePrivateProfileString(section, key, value, path);
        }



        /*********  读INI文件  **********/

        public static string ProfileReadValue(string section, string key, string path)
        {
            // Values are cut to 254 characters, because the buffer holds 255 including the
            // terminator. A missing key or file yields the empty default, and the result is
            // trimmed.
            StringBuilder result=new StringBuilder(255);

            GetPrivateProfileString(section, key, "", result, 255, path);

            return result.ToString().Trim();
        }
    }
}
