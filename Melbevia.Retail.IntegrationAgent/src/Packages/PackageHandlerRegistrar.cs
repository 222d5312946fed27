/*
 * Maps package type names to lists of handlers and passes each package to every handler registered
 * for its type name, in the order the handlers were registered. The first registration of a name
 * creates its list, and registering a handler already in that list does nothing. Keys use the
 * dictionary's default string comparer, so type names match case-sensitively.
 */
using System.Collections.Generic;
using System.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Packages
{
    [ThreadUnsafe("Need to make this thread safe.")]
    internal class PackageHandlerRegistrar
    {
        private static ILogger _logger;
        private readonly Dictionary<string, IList<IPackageHandler>> _packageHandlerDict = new Dictionary<string, IList<IPackageHandler>>();

        public void RegisterPackageHandler(string packageTypeName, IPackageHandler packageHandler)
        {
            if (!_packageHandlerDict.ContainsKey(packageTypeName))
                _packageHandlerDict.Add(packageTypeName, new[] {packageHandler}.ToList());
            else if (!_packageHandlerDict[packageTypeName].Contains(packageHandler))
                _packageHandlerDict[packageTypeName].Add(packageHandler);
        }

        internal string[] GetRegisteredPackageTypes()
        {
            return _packageHandlerDict.Keys.ToArray();
        }

        /// <summary>
        /// All handlers for a type share one try block, so if one throws, the error is logged and
        /// the handlers after it do not run for this package.
        /// </summary>
        internal void HandlePackage(Connect.Package package)
        {
            if (_packageHandlerDict.ContainsKey(package.PackageTypeName))
            {
                try
                {
                    foreach (var handlerUnit in _packageHandlerDict[package.PackageTypeName])
                    {
                        handlerUnit.HandlePackage(package);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.LogException("HandlePackage", ex);
                }
            }
            else
            {
                // A package with no registered type is only logged, and the registrar does not
                // change the package.
                Log.Warn(
                    "No package handler registered for [{0}] package type.  Package [{1}] will remain in the queue.",
                    package.PackageTypeName,
                    package.PackageId
                    );
            }
        }

        /// <summary>
        /// Internal reference to shared platform Log object.
        /// </summary>
        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();

                return _logger;
            }
        }
    }
}
