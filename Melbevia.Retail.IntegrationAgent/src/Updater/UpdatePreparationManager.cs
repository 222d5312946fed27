/*
 * Copies the update controller executable and its .config file from the bin directory into the
 * updates working directory, then starts the controller there with the package id as its argument.
 * CopyUpdateController is expected to run before LaunchUpdateController, because the launch names
 * the executable only relative to that directory. Both methods log and swallow every exception, so
 * callers get no signal of failure.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Contracts;

namespace Melbevia.Retail.IntegrationAgent.Updater
{
    /// <summary>
    /// Class responsible for preparing and launching the update controller.
    /// </summary>
    internal class UpdatePreparationManager
    {
        #region Constants

        public static readonly string UPDATE_CONTROLLER_NAME = "UpdateController.exe";

        #endregion

        #region Private Members

        private IFileHelper _fileHelper;
        private IDirectoryHelper _directoryHelper;
        private IDirectoryConfig _directoryConfig;
        private static ILogger _logger;
        private Func<IProcessHelper> _processFactory; //Used to make our process wrapper unit testable

        #endregion

        #region CTORS

        /// <summary>
        /// Public constructor
        /// </summary>
        public UpdatePreparationManager(IDirectoryConfig directoryConfig, IFileHelper fileHelper, IDirectoryHelper directoryHelper, Func<IProcessHelper> processFactory)
        {
            // A factory is stored rather than a process, so each launch creates a fresh helper
            // from it.
            _fileHelper = fileHelper;
            _directoryHelper = directoryHelper;
            _directoryConfig = directoryConfig;
            _processFactory = processFactory;
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Copy the UpdateController to the standard updatesDir
        /// </summary>
        public void CopyUpdateController()
        {
            try
            {
                // If copying the executable throws, the .config copy is skipped, because both
                // copies share one try block.
                _fileHelper.CopyFile(Path.Combine(_directoryConfig.BinDirectory,"UpdateController.exe"), Path.Combine(UpdateEnvironment.GetUpdatesWorkingDir(_directoryConfig),"UpdateController.exe"));
                _fileHelper.CopyFile(Path.Combine(_directoryConfig.BinDirectory, "UpdateController.exe.config"), Path.Combine(UpdateEnvironment.GetUpdatesWorkingDir(_directoryConfig), "UpdateController.exe.config"));

            }
            catch (Exception e)
            {
                Log.LogException("CopyUpdateController", e);
            }

        }

        /// <summary>
        /// Launch the Update Controller from the standard updatesDir
        /// </summary>
        /// <param name="packageId"></param>
        public void LaunchUpdateController(Guid packageId)
        {
            try
            {
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                procStartInfo.WorkingDirectory = (UpdateEnvironment.GetUpdatesWorkingDir(_directoryConfig));
                procStartInfo.FileName = UPDATE_CONTROLLER_NAME;
                // Guid.ToString() gives the hyphenated 36-character form, which is passed as the
                // controller's only command-line argument.
                procStartInfo.Arguments = packageId.ToString(); ;

                // The helper is disposed as soon as Start returns; nothing here waits for the
                // controller to exit.
                using (IProcessHelper p = _processFactory())
                {
                    p.StartInfo = procStartInfo;
                    Log.Info("Launching Integration Agent Update Controller: {0}\\{1} {2})", procStartInfo.WorkingDirectory, procStartInfo.FileName, procStartInfo.Arguments);
                    p.Start();
                }
            }
            catch (Exception e)
            {
                Log.LogException("LaunchUpdateController", e);
            }

        }

        #endregion

        #region Private Properties

        private static ILogger Log
        {
            get
            {
                // Created on first access and then shared by every instance through the static
                // field.
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }

        #endregion
    }

}
