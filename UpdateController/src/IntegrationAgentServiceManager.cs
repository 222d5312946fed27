/*
 * Stops or starts the Windows service through an injected IServiceControllerHelper and reports
 * success as a bool. Each operation logs the current status, issues the command, waits up to a
 * fixed timeout for the target status, and then re-reads the status to decide the result.
 * Exceptions are logged as warnings rather than rethrown, so callers must check the returned
 * value. A single logger is shared by all instances and created on first use.
 */
using System;
using System.ServiceProcess;
using Melbevia.Retail.IntegrationAgent.Platform;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    internal class IntegrationAgentServiceManager
    {
        public const string IntegrationAgentServiceName = "Melbevia Integration Agent";
        /// <summary>
        /// Wait limit in seconds, turned into a TimeSpan before each Stop or Start wait.
        /// </summary>
        private const int ServiceWaitTimeout = 30;
        private IServiceControllerHelper _serviceControllerHelper;
        private static ILogger _logger;
        public IntegrationAgentServiceManager(IServiceControllerHelper serviceControllerHelper)
        {
            this._serviceControllerHelper = serviceControllerHelper;
        }
        public bool StopService()
        {
            bool stopped = false;
            Log.Info("Attempting to stop the {0} service [Status={1}]", new object[]
			{
				"Melbevia Integration Agent", 
				this._serviceControllerHelper.Status
			});
            // When the helper reports that the service cannot be stopped, no stop is attempted and
            // the method returns false.
            if (this._serviceControllerHelper.CanStop)
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromSeconds(ServiceWaitTimeout);
                    this._serviceControllerHelper.Stop();
                    // Success is judged from the status read after the wait, not from the wait
                    // itself. If Stop, the wait or that read throws, the flag stays false.
                    this._serviceControllerHelper.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    stopped = (this._serviceControllerHelper.Status == ServiceControllerStatus.Stopped);
                }
                catch (Exception ex)
                {
                    Log.Warn("Exception stopping the {0} service: {1}", new object[]
					{
						"Melbevia Integration Agent", 
						ex.Message
					});
                }
            }
            else
            {
                Log.Warn("You cannot stop the {0} service...you can only hope to contain it!", new object[]
				{
					"Melbevia Integration Agent"
				});
            }
            // The outcome is logged with the status re-read at this point, so a failure message
            // shows where the service was left.
            if (stopped)
            {
                Log.Info("The {0} service was successfully stopped.", new object[]
				{
					"Melbevia Integration Agent"
				});
            }
            else
            {
                Log.Warn("There was an error stopping the {0} service [Status={1}].", new object[]
				{
					"Melbevia Integration Agent", 
					this._serviceControllerHelper.Status
				});
            }
            return stopped;
        }
        /// <summary>
        /// Unlike StopService, there is no capability check here: Start is always attempted, and
        /// any exception leaves the result false.
        /// </summary>
        internal bool StartService()
        {
            bool started = false;
            Log.Info("Attempting to start the {0} service [Status={1}]", new object[]
			{
				"Melbevia Integration Agent", 
				this._serviceControllerHelper.Status
			});
            try
            {
                TimeSpan timeout = TimeSpan.FromSeconds(ServiceWaitTimeout);
                this._serviceControllerHelper.Start();
                this._serviceControllerHelper.WaitForStatus(ServiceControllerStatus.Running, timeout);
                started = (this._serviceControllerHelper.Status == ServiceControllerStatus.Running);
            }
            catch (Exception ex)
            {
                Log.Warn("Exception starting the {0} service: {1}", new object[]
				{
					"Melbevia Integration Agent", 
					ex.Message
				});
            }
            if (started)
            {
                Log.Info("The {0} service was successfully started.", new object[]
				{
					"Melbevia Integration Agent"
				});
            }
            else
            {
                Log.Warn("There was an error starting the {0} service [Status={1}].", new object[]
				{
					"Melbevia Integration Agent", 
					this._serviceControllerHelper.Status
				});
            }
            return started;
        }
        /// <summary>
        /// Created lazily on the first log call and then reused by every instance of this class.
        /// </summary>
        private static ILogger Log
        {
            get
            {
                if (IntegrationAgentServiceManager._logger == null)
                {
                    IntegrationAgentServiceManager._logger = LoggingFactory.GetLogger();
                }
                return IntegrationAgentServiceManager._logger;
            }
        }
    }
}
