/*
 * Entry logic for the update controller process, run for one package id. Run moves the working
 * directory to the executable's folder, reads the executable's .config file and sets up log4net
 * logging from it. It then derives the agent base directory from the working directory and hands
 * it, with directory and file helpers, to UpdateController. Failures after logging starts are
 * logged and reported as false, while earlier failures propagate to the caller.
 */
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
        /// <summary>
        /// SetWorkingDirectory must run first, because the config file below is looked up by a bare
        /// file name relative to the current directory.
        /// </summary>
        public bool Run()
        {
            this.SetWorkingDirectory();
            // The name is the executable's file name plus ".config", for example
            // "UpdateController.exe.config".
            string configFileName = Path.GetFileName(Assembly.GetExecutingAssembly().Location) + ".config";
            if (!File.Exists(configFileName))
            {
                throw new ApplicationException(string.Format("Unable to find {0} config file!", configFileName));
            }
            // A missing file, malformed XML or a missing log4net section throws out of Run here,
            // before the try block below and before any logger is set up.
            string configXml = XElement.Parse(File.ReadAllText(configFileName)).ToString(SaveOptions.DisableFormatting);
            // Logging must be initialized before the first Log call, since the Log property caches
            // whatever logger LoggingFactory returns.
            this.InitializeLogging(configXml);
            Log.Info("=============== Starting Update Controller version {0} for update package {1} ===============", new object[]
			{
				Assembly.GetExecutingAssembly().GetName().Version, 
				this._packageId
			});
            try
            {
                string agentBaseDir = Environment.CurrentDirectory;
                // This line and the next strip two trailing path segments, for example "C:\A\B\C"
                // becomes "C:\A". With too few separators, LastIndexOf returns -1 and Substring
                // throws, which the catch below turns into false.
                agentBaseDir = agentBaseDir.Substring(0, agentBaseDir.LastIndexOf(Path.DirectorySeparatorChar));
                agentBaseDir = agentBaseDir.Substring(0, agentBaseDir.LastIndexOf(Path.DirectorySeparatorChar));
                UpdateControllerDirectoryConfig directoryConfig = new UpdateControllerDirectoryConfig(agentBaseDir);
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
                // Only the exception message is logged, not its stack trace.
                Log.Error("Error running update controller: {0}", new object[]
				{
					ex.Message
				});
            }
            return false;
        }
        /// <summary>
        /// Points the current directory at the folder of the entry assembly. It falls back to the
        /// executing assembly when GetEntryAssembly returns null, and only assigns when the two
        /// paths differ, ignoring case.
        /// </summary>
        private void SetWorkingDirectory()
        {
            string assemblyLocation = string.Empty;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                assemblyLocation = entryAssembly.Location;
            }
            else
            {
                entryAssembly = Assembly.GetExecutingAssembly();
                if (entryAssembly != null)
                {
                    assemblyLocation = entryAssembly.Location;
                }
            }
            string directoryName = Path.GetDirectoryName(assemblyLocation);
            if (!Environment.CurrentDirectory.Equals(directoryName, StringComparison.InvariantCultureIgnoreCase))
            {
                Environment.CurrentDirectory = directoryName;
            }
        }
        private void InitializeLogging(string configXmlString)
        {
            XDocument xdocument = XDocument.Parse(configXmlString);
            // Element returns null when either element is absent, so a config without
            // configuration/log4net fails here with a NullReferenceException.
            XElement xelement = xdocument.Element("configuration").Element("log4net");
            string log4NetConfigXml = xelement.ToString();
            Log4NetLoggingConfigurator configurator = new Log4NetLoggingConfigurator(log4NetConfigXml);
            // The two string literals carry the same values as the LoggingPlatformAssembly and
            // LoggingProvider constants.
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
