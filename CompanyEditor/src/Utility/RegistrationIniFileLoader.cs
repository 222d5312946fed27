/*
 * Returns the SerialNumber value from the Registration section of Registration.ini in the given
 * directory. A missing file throws FileNotFoundException.
 */
using System.IO;

namespace CompanyEditor.Utility
{
    public static class RegistrationIniFileLoader
    {
        public const string REGISTRATION_INI_FILENAME = "Registration.ini";
        public const string REGISTRATION_SECTION = "Registration";
        public const string SERIAL_NUMBER_KEY = "SerialNumber";

        public static string ReadSerialNumber(string directory)
        {
            var fname = Path.Combine(directory, REGISTRATION_INI_FILENAME);

            if (!File.Exists(fname))
            {
                throw new FileNotFoundException(string.Format("The {0} file was not found in the {1} directory!",
                                                              Path.GetFileName(fname), Path.GetDirectoryName(fname)));
            }

            var iniFile = new IniFileReader(fname);
            // If the key is absent, GetValue falls back to the empty default, so the caller gets
            // an empty string instead of an exception.
            return iniFile.GetValue(REGISTRATION_SECTION, SERIAL_NUMBER_KEY, string.Empty);
        }
    }
}
