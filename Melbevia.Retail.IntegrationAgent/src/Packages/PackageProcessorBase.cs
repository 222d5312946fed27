using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melbevia.Connect;
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Packages
{
    [CodeQuality(Author = "developer", DateCreated = "02/18/2010")]
    public abstract class PackageProcessorBase : IDisposable, IPackageHandler
    {
        [GuardedBy("_queue")]
        private Package _packageCurrentlyProcessing;
        private volatile bool _isProcessingQueue;
        private ILogger _logger;

        [GuardedBy("Self")]
        [Guards("_packageCurrentlyProcessing")]
        private Queue<Package> _queue = new Queue<Package>();
        private AutoResetEvent _waitHandle = new AutoResetEvent(false);

        /// <summary>
        /// The constructor of the instance.
        /// </summary>
        public PackageProcessorBase()
        {
        }

        /// <summary>
        /// Releases resources when the instance is no longer needed.
        /// </summary>
        public void Dispose()
        {
            _waitHandle.Close();
        }

        protected Queue<Package> Queue
        {
            get
            {
                return _queue;
            }
        }

        /// <summary>
        /// Adds a package to the list to be processed by the Integration Agent.
        /// If the package is already in the list, don't add it.
        /// If the package is being processed, don't add it.
        /// </summary>
        /// <param name="package"></param>
        public void HandlePackage(Package package)
        {
            string methodName = Diag.GetMethodName();

            Diag.CheckArgumentNull(() => package);

            Log.Debug("{0} enter: {1}", methodName, GetPackageName(package));
            
            bool queuePackage = false;

            // Block queuing routine for thread safety
            //      Check to make sure the package isn't already in the queue
            //      Check to make sure the package isn't being processed
            lock (_queue)
            {
                bool packageIdAlreadyQueued = _queue.Any(o => o.PackageId == package.PackageId);

                if (!packageIdAlreadyQueued)
                {
                    if (_packageCurrentlyProcessing == null)
                    {
                        queuePackage = true;
                    }
                    else if (package.PackageId != _packageCurrentlyProcessing.PackageId)
                    {
                        queuePackage = true;
                    }
                    else
                    {
                        Log.Debug("{0}: Incoming package currently being processed and will not be queued: {1}", methodName, GetPackageName(package));
                    }

                    if (queuePackage)
                    {
                        _queue.Enqueue(package);
                        Log.Info("Incoming package has been queued up for processing: {0}", GetPackageName(package));
                    }
                }
                
                if (queuePackage && !_isProcessingQueue)
                {
                    Log.Debug("{0}: Firing off queue processor on the thread pool.", methodName);
                    ThreadPool.QueueUserWorkItem(ProcessQueue);
                    // Wait until ProcessQueue routine sets the flag ...
                    _waitHandle.WaitOne();
                }
            }

            Log.Debug("{0} exit: {1}", methodName, GetPackageName(package));
        }

        private string GetPackageName(Package package)
        {
            string packageLogicalDescription = package.PackageId.ToString();

            if (!String.IsNullOrEmpty(package.PayloadPath))
                packageLogicalDescription += " - " + Path.GetFileName(package.PayloadPath);

            return packageLogicalDescription;
        }

        private void ProcessQueue(object state)
        {
            string methodName = Diag.GetMethodName();

            Log.Debug("{0} enter", methodName);
            
            // Set the flag to true, then signal the waiting thread so it will know that we are ready
            _isProcessingQueue = true;
            _waitHandle.Set();

            bool arePackagesLeftToProcess = false;            
            lock (_queue)
            {
                arePackagesLeftToProcess = _queue.Count > 0;
            }
            
            while (arePackagesLeftToProcess)
            {
                Package packageToProcess = null;

                lock (_queue)
                {
                    packageToProcess = _queue.Dequeue();
                    this.Log.Debug("Dequeued {0}", GetPackageName(packageToProcess));
                    _packageCurrentlyProcessing = packageToProcess;
                }

                if (packageToProcess != null)
                    ProcessPackage(packageToProcess);

                lock (_queue)
                {
                    _packageCurrentlyProcessing = null;

                    arePackagesLeftToProcess = _queue.Count > 0;

                    if (!arePackagesLeftToProcess)
                        _isProcessingQueue = false;
                }
            }

            Log.Debug("{0} exit", methodName);
        }

        protected virtual void ProcessPackage(Package package)
        {
        }

        ILogger Log
        {
            get
            {
                if (this._logger == null)
                {
                    this._logger = LoggingFactory.GetLogger(GetType().Name);                    
                }                

                return this._logger;
            }
        }       
    }
}
