/*
 * Hosts the agent runtime as a Windows service. OnStart builds the runtime from the entry
 * assembly's path and hands initialization to a pool thread, so OnStart returns without waiting
 * for it. OnStop reads the flag that worker sets to decide whether the runtime needs stopping.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;
using System.Reflection;
using Melbevia.Retail.IntegrationAgent.Runtime;

namespace Melbevia.Retail.IntegrationAgent.Service
{
    public class CyleFen : ServiceBase
    {
        private AgentRuntimeApp _app;
        /// <summary>
        /// Volatile because the pool thread writes it while OnStop reads it on another thread.
        /// </summary>
        private volatile bool _initialized = false;
        private IContainer components = null;

        public CyleFen()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            Thread.Sleep(2000);
            _app = new AgentRuntimeApp(System.Reflection.Assembly.GetEntryAssembly().Location);

            // Initialize and start service
            ThreadPool.QueueUserWorkItem(new WaitCallback((object o) =>
            {
                if (_app.Initialize())
                {
                    _initialized = true;
                    _app.Start();
                }
                else
                {
                    // Stop runs OnStop, which finds the flag still false and skips stopping the
                    // runtime.
                    Stop();
                }
            }));
        }

        protected override void OnStop()
        {
            if (_initialized)
            {
                _app.Stop();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ServiceName = "Melbevia.Retail.IntegrationAgent.Service";
        }
    }
}
