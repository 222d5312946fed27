using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// A ServiceController behind IServiceControllerHelper. Where there is no service control manager (Mono on Linux:
    /// ServiceController throws NotImplementedException), the app settings MonoServiceLockFile and MonoServiceArguments
    /// name a service run by mono-service: its lock file holds the pid (running while it exists), stop = kill -TERM,
    /// start = mono-service with the arguments.
    /// </summary>
    public class ServiceControllerHelper : ServiceController, IServiceControllerHelper
    {
        private readonly string _monoServiceLockFile = ConfigurationManager.AppSettings["MonoServiceLockFile"];

        public ServiceControllerHelper(string name)
            : base(name)
        {
        }

        ServiceControllerStatus IServiceControllerHelper.Status
        {
            get { return _monoServiceLockFile == null ? Status : File.Exists(_monoServiceLockFile) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        bool IServiceControllerHelper.CanStop
        {
            get { return _monoServiceLockFile == null ? CanStop : File.Exists(_monoServiceLockFile); }
        }

        void IServiceControllerHelper.Stop()
        {
            if (_monoServiceLockFile == null)
                Stop();
            else
                Process.Start("kill", "-TERM " + File.ReadAllText(_monoServiceLockFile).Trim()).WaitForExit();
        }

        void IServiceControllerHelper.Start()
        {
            if (_monoServiceLockFile == null)
                Start();
            else
                Process.Start("mono-service", ConfigurationManager.AppSettings["MonoServiceArguments"]).WaitForExit();
        }

        void IServiceControllerHelper.WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (_monoServiceLockFile == null)
                WaitForStatus(desiredStatus, timeout);
            else
                for (var watch = Stopwatch.StartNew(); ((IServiceControllerHelper)this).Status != desiredStatus; Thread.Sleep(250))
                    if (watch.Elapsed > timeout)
                        throw new System.ServiceProcess.TimeoutException();
        }
    }
}
