/*
 * Watches the Registration.ini file through the FileManager base class. When the base class asks
 * it to load the file, it reads the SerialNumber key of the Registration section into
 * SerialNumber, passing String.Empty as the fallback. TopLevelDirectoryManager later copies that
 * value onto each of its companies.
 */
using System;
using System.Text;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    public class RegistrationIniFileMgr : FileManager
    {
        #region Constants
        public const string REGISTRATION_INI_FILENAME = "Registration.ini";
        public const string REGISTRATION_SECTION = "Registration";
        public const string SERIAL_NUMBER_KEY = "SerialNumber";
        #endregion

        #region Properties
        public string SerialNumber { get; set; }
        #endregion

        public RegistrationIniFileMgr(IServiceModuleContext serviceModuleContext) : base (serviceModuleContext)
        {
            // The base class watches this file name. TopLevelDirectoryManager also finds this
            // manager by comparing FileToMonitor with this same constant.
            FileToMonitor = REGISTRATION_INI_FILENAME;
        }

        /// <summary>
        /// Called with the file's full path. It overwrites SerialNumber on each load, so the latest
        /// file contents win.
        /// </summary>
        protected override void LoadFileContents(string fullPath)
        {
            Log.Info("Loading [{0}] file...", fullPath);

            var iniFileReader = new IniFileReader(fullPath);

            SerialNumber = iniFileReader.GetValue(REGISTRATION_SECTION, SERIAL_NUMBER_KEY, String.Empty);

            Log.Info("Loaded [{0}] file...", fullPath);
        }

        #region Logging
        private IRetailLogger Log
        {
            get { return _serviceModuleContext.GetLogger(); }
        }

        private void LogException(string message, Exception exception)
        {
            var errorMessage = new StringBuilder(message);
            errorMessage.Append(" Exception:");
            errorMessage.Append(exception.Message);
            var inner = exception.InnerException;
            while (inner != null)
            {
                errorMessage.Append(" InnerException:");
                errorMessage.Append(inner.Message);
                inner = inner.InnerException;
            }
            Log.Error(errorMessage.ToString());
        }
        #endregion
    }
}
