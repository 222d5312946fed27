/*
 * Reads the Companies section of Companies.ini in the given directory and builds one Company for
 * each key. The key is used as the name and its value as the third argument. A missing file raises
 * FileNotFoundException, which names the file and the directory.
 */
using System.Collections.Generic;
using System.IO;
using CompanyEditor.Model;
using CompanyEditor.Properties;

namespace CompanyEditor.Utility
{
    public class CompaniesIniFileLoader
    {
        public const string COMPANIES_INI_FILENAME = "Companies.ini";
        private const string COMPANIES_SECTION = "Companies";

        public static List<Company> ReadCompanies(string directory)
        {
            var fname = Path.Combine(directory, COMPANIES_INI_FILENAME);

            if (!File.Exists(fname))
            {
                throw new FileNotFoundException(string.Format("The {0} file was not found in the {1} directory!", 
                                                              Path.GetFileName(fname), Path.GetDirectoryName(fname)));
            }

            var iniFile = new IniFileReader(fname);
            var companies = new List<Company>();

            foreach (var compName in iniFile.GetKeys(COMPANIES_SECTION))
            {
                // The value is read with an empty default, and every flag passed to CreateCompany
                // is false.
                companies.Add(Company.CreateCompany(compName, false, iniFile.GetValue(COMPANIES_SECTION, compName, string.Empty), false, false, false));
            }

            return companies;
        }
    }
}
