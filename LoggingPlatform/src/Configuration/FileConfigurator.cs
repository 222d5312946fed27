using System;
using System.IO;

/// <summary>
/// Summary description for FileConfigurator.
/// </summary>
namespace Melbevia.Platform.Configuration 
{
    /// <summary>
    /// Expects a full file path and will load the file and then proceed as an XmlConfigurator
    /// </summary>
	public abstract class FileConfigurator : Configurator
	{
        /// <summary>
        /// The config string (contains the contents of full path file)
        /// </summary>
		protected string ConfigString;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileConfigurator"/> class.
        /// </summary>
        /// <param name="fullFilePath">The full file path.</param>
        public FileConfigurator(string fullFilePath)
		{
            // Load the Xml from disk
            ConfigString = ReadConfigFile(fullFilePath);
        }

        /// <summary>
        /// Reads the config file.
        /// </summary>
        /// <param name="fullFilePath">The full file path.</param>
        /// <returns>the xml read from the file</returns>
        private string ReadConfigFile(string fullFilePath)
        {
            string fileText = String.Empty;

            try
            {
                using (StreamReader sr = new StreamReader(fullFilePath))
                {
                    fileText = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format("FileConfigurator.ReadConfigFile: Exception during reading of config file {0}", fullFilePath), e);
            }

            return fileText;
        }	    
	}
}
