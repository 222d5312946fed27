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
    /// name a service run by mono-service: its lock file holds the pid (running while it exists), stop = kill -TERM
    /// (stopped once that process has exited: mono-service deletes the lock file before), start = mono-service with the
    /// arguments.
    /// </summary>
    public class ServiceControllerHelper : ServiceController, IServiceControllerHelper
    {
        private readonly string _monoServiceLockFile = ConfigurationManager.AppSettings["MonoServiceLockFile"];
        private int _stoppingPid;

        public ServiceControllerHelper(string name)
            : base(name)
        {
        }

        ServiceControllerStatus IServiceControllerHelper.Status
        {
            get { return _monoServiceLockFile == null ? Status : File.Exists(_monoServiceLockFile) ? ServiceControllerStatus.Running : IsRunning(_stoppingPid) ? ServiceControllerStatus.StopPending : ServiceControllerStatus.Stopped; }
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
            {
                _stoppingPid = int.Parse(File.ReadAllText(_monoServiceLockFile).Trim());
                Process.Start("kill", "-TERM " + _stoppingPid).WaitForExit();
            }
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                return pid != 0 && !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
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
