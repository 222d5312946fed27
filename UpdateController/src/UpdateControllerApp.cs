using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Platform.Configuration;
using Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    internal class UpdateControllerApp
    {
        private const string ConfigExtension = ".config";
        private const string LoggingPlatformAssembly = "CorePlatform";
        private const string LoggingProvider = "Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net.Log4NetLoggingProvider";
        private Guid _packageId;
        private static ILogger _logger;
        public UpdateControllerApp(Guid packageId)
        {
            this._packageId = packageId;
        }
        public bool Run()
        {
            string text = Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".config";
            if (!File.Exists(text))
            {
                throw new ApplicationException(string.Format("Unable to find {0} config file!", text));
            }
            string text2 = XElement.Parse(File.ReadAllText(text)).ToString(SaveOptions.DisableFormatting);
            this.SetWorkingDirectory();
            this.InitializeLogging(text2);
            Log.Info("=============== Starting Update Controller version {0} for update package {1} ===============", new object[]
			{
				Assembly.GetExecutingAssembly().GetName().Version, 
				this._packageId
			});
            try
            {
                string text3 = Environment.CurrentDirectory;
                text3 = text3.Substring(0, text3.LastIndexOf(Path.DirectorySeparatorChar));
                text3 = text3.Substring(0, text3.LastIndexOf(Path.DirectorySeparatorChar));
                UpdateControllerDirectoryConfig directoryConfig = new UpdateControllerDirectoryConfig(text3);
                Log.Info("Update Controller running from {0} directory.", new object[]
				{
					Environment.CurrentDirectory
				});
                UpdateController updateController = new UpdateController(this._packageId, directoryConfig, new DirectoryHelper(), new FileHelper());
                updateController.Run();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error running update controller: {0}", new object[]
				{
					ex.Message
				});
            }
            return false;
        }
        private void SetWorkingDirectory()
        {
            string text = string.Empty;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                text = entryAssembly.Location;
            }
            else
            {
                entryAssembly = Assembly.GetExecutingAssembly();
                if (entryAssembly != null)
                {
                    text = entryAssembly.Location;
                }
            }
            string directoryName = Path.GetDirectoryName(text);
            if (!Environment.CurrentDirectory.Equals(directoryName, StringComparison.InvariantCultureIgnoreCase))
            {
                Environment.CurrentDirectory = directoryName;
            }
        }
        private void InitializeLogging(string configXmlString)
        {
            XDocument xdocument = XDocument.Parse(configXmlString);
            XElement xelement = xdocument.Element("configuration").Element("log4net");
            string log4NetConfigXml = xelement.ToString();
            Log4NetLoggingConfigurator configurator = new Log4NetLoggingConfigurator(log4NetConfigXml);
            LoggingFactory.InitializeLogging("CorePlatform", "Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net.Log4NetLoggingProvider", configurator);
        }
        private static ILogger Log
        {
            get
            {
                if (UpdateControllerApp._logger == null)
                {
                    UpdateControllerApp._logger = LoggingFactory.GetLogger();
                }
                return UpdateControllerApp._logger;
            }
        }
    }
}
