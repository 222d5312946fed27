/*
 * Reads a whole configuration file into ConfigString once, during construction, for derived
 * configurators to parse. Any failure to open or read the file is rethrown as an
 * InvalidOperationException that names the path.
 */
using System;
using System.IO;

namespace Melbevia.Retail.IntegrationAgent.Platform.Configuration
{
    public abstract class FileConfigurator : Configurator
    {
        protected string ConfigString;

        public FileConfigurator(string fullFilePath)
        {
            this.ConfigString = ReadConfigFile(fullFilePath);
        }

        private string ReadConfigFile(string fullFilePath)
        {
            string configString = String.Empty;
            try
            {
                using (StreamReader sr = new StreamReader(fullFilePath)) 
                {
                    configString = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as InnerException, including when the file is
                // missing or access is denied.
                throw new InvalidOperationException(String.Format("FileConfigurator.ReadConfigFile: Exception during reading of config file {0}", fullFilePath), ex);
            }

            return configString;
        }
    }
}
