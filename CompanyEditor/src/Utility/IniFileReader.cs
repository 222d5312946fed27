using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CompanyEditor.Utility
{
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

        //declare the DLL import for WritePrivateProfileString
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int WritePrivateProfileString(string lpAppName,
                                                            string lpKeyName,
                                                            string lpString,
                                                            string lpFilename);
        #endregion

        public IniFileReader(string iniFile)
        {
            FileName = iniFile;
        }

        public IniFileReader()
        {
            // empty constructor
        }

        /// <summary>
        /// INI file name and path accessor.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(_fileName))
                {
                    throw new Exception("Attempt to access FileName before setting it.");
                }

                return _fileName;
            }
            set { _fileName = value; }
        }

        /// <summary>
        /// Get a list of sections contained in the INI file.
        /// </summary>
        /// <returns>A array of section names.</returns>
        public List<string> GetSections()
        {
            var max = new string(' ', 65536);
            GetPrivateProfileString(null, null, null, max, 65536, FileName);
            var sections = max;

            var sectionList = new List<string>(sections.Split(new[] { '\0' }));
            sectionList.RemoveRange(sectionList.Count - 2, 2);

            return sectionList;
        }

        /// <summary>
        /// Get a list of key names contained in a given section.
        /// </summary>
        /// <param name="section">Section containing the keys to search.</param>
        /// <returns>Array of keys found.</returns>
        public List<string> GetKeys(string section)
        {
            var max = new string(' ', 32768);
            GetPrivateProfileString(section, null, null, max, 32768, FileName);
            var keys = max;

            var keyList = new List<string>(keys.Split(new[] { '\0' }));
            keyList.RemoveRange(keyList.Count - 2, 2);

            return keyList;
        }

        /// <summary>
        /// Get a string value from a given key within the section.
        /// </summary>
        /// <param name="section">Seciton that contains the given key.</param>
        /// <param name="key">Key containing the desired value.</param>
        /// <param name="defaultValue">Value to return if no value is found in the given key.</param>
        /// <returns>String value of the given key.</returns>
        public virtual string GetValue(string section, string key, string defaultValue)
        {
            var retVal = new string(' ', 16384);
            GetPrivateProfileString(section, key, defaultValue, retVal, 16384, FileName);
            return (retVal.Split(new[] { '\0' }))[0];
        }

        /// <summary>
        /// Set or initialize a value to a given key within a given section.
        /// </summary>
        /// <param name="section">Section to set the key value.</param>
        /// <param name="key">Key to be set.</param>
        /// <param name="value">Value that gets set to the given key.</param>
        public void SetValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, FileName);
        }
    }
}
