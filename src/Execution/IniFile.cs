using System.Text;
using System.IO;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.Execution
{
    /// <summary>
    /// Thin wrapper over the Windows profile API for reading single values from an ini file at a
    /// fixed path.
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public string IniReadValue(string section, string key)
        {
            StringBuilder temp = new StringBuilder(255);
            // Values longer than 254 characters are cut off to fit the 255-character buffer, and a
            // missing key or section yields an empty string.
            NativeMethods.GetPrivateProfileString(section, key, string.Empty, temp, 255, path);
            return temp.ToString();
        }
    }
}
