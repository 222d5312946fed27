using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Melbevia.Retail.CounterPointCore.Platform.Utility
{
    /// <summary>
    /// Reads CounterPoint INI files (Companies.ini, Registration.ini)
    /// </summary>
    public class IniFileReader
    {
        private string _fileName;

        #region Common Win32 API Declarations
        //declare the DLL import for GetPrivateProfileString
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int GetPrivateProfileString(string lpAppName,
                                                          string lpKeyName,
                                                          string lpDefault,
                                                          string lpReturnString,
                                                          int nSize,
                                                          string lpFilename);
        #endregion

        public IniFileReader(string iniFile)
        {
            _fileName = iniFile;
        }

        /// <summary>
        /// Get a list of key names contained in a given section.
        /// </summary>
        /// <param name="section">Section containing the keys to search.</param>
        /// <returns>Array of keys found.</returns>
        public List<string> GetKeys(string section)
        {
            var keys = new string(' ', 32768);
            GetPrivateProfileString(section, null, null, keys, 32768, _fileName);

            var keyList = new List<string>(keys.Split(new[] { '\0' }));
            keyList.RemoveRange(keyList.Count - 2, 2);

            return keyList;
        }

        /// <summary>
        /// Get a string value from a given key within the section.
        /// </summary>
        /// <param name="section">Section that contains the given key.</param>
        /// <param name="key">Key containing the desired value.</param>
        /// <param name="defaultValue">Value to return if no value is found in the given key.</param>
        /// <returns>String value of the given key.</returns>
        public string GetValue(string section, string key, string defaultValue)
        {
            var retVal = new string(' ', 16384);
            GetPrivateProfileString(section, key, defaultValue, retVal, 16384, _fileName);
            return (retVal.Split(new[] { '\0' }))[0];
        }
    }
}
