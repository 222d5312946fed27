using System;
using System.Collections.Generic;
using System.Linq;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Runtime;
using System.Xml.Linq;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    //--------------------------------------------------------------------------
    // ServiceModuleManager
    //--------------------------------------------------------------------------
    //! Helper class used by ServiceAppManager to instantiate instances of modules
    internal class ServiceModuleManager
    {
        private static ILogger _logger;

        public ServiceModuleManager( ServiceAppManager serviceAppManager, ServiceModuleMetadata serviceModuleDiscoveryInfo)
        {
            ServiceAppManager = serviceAppManager;
            ServiceModuleName = serviceModuleDiscoveryInfo.ServiceModuleName;
            AssemblyName = serviceModuleDiscoveryInfo.AssemblyName;
            ClassName = serviceModuleDiscoveryInfo.ClassName;
        }

        /// <summary>
        /// Custom ToString() output for ServideModule.
        /// </summary>
        public override string ToString()
        {
            return ServiceModuleName + " (" + ClassName + ")";
        }


        //======================================================================
        // Public
        //======================================================================
        //! Discovered service module name identifies the object
        public string ServiceModuleName { get; internal set; }

        //! Assembly name containing the service module
        public string AssemblyName { get; internal set; }

        //! Class name that implements the service
        public string ClassName { get; internal set; }

        //! Indicates whether or not the module should be loaded during initialization.
        public bool SuppressLoad { get; internal set; }

        //! Collection of named instances
        internal IList<ServiceModuleInstance> Instances { get; set; }

        /// <summary>
        /// Reference to the parent service 
        /// @hideinitializer
        /// @hidecallgraph
        /// </summary>
        public Runtime.ServiceAppManager ServiceAppManager
        {
            get;
            internal set;
        }

        //======================================================================
        // Implementation
        //======================================================================
        /// <summary>
        /// Internal reference to shared platform Log object.
        /// </summary>
        /// @hideinitializer
        /// @hidecallgraph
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

        internal bool Initialize()
        {
            try
            {
                Log.Info("Initializing service module => {0}", ServiceModuleName );

                // Get handle to hosting service
                ServiceAppManager owningServiceApp = this.ServiceAppManager;

                // Create the instance collection.
                Instances = new List<ServiceModuleInstance>();
                
                XElement nameTypeElement = null;
                bool isDisabled = false;
                bool useDefaultInstance = false;

                // See if any service modules are listed in the service configuration file.
                if ( owningServiceApp.FullAppConfigInfo == null )
                    useDefaultInstance = true; // use a default instance
                else if (owningServiceApp.FullAppConfigInfo.Element("ServiceModules") == null)
                    useDefaultInstance = true; // use a default instance
                else if (!owningServiceApp.FullAppConfigInfo.Element("ServiceModules").Elements("ServiceModule").Any(o => o.Attribute("Name").Value == this.ServiceModuleName))
                    useDefaultInstance = true;   // use a default instance
                else
                {
                    // Determine if service module is not configured as disabled.
                    nameTypeElement = owningServiceApp.FullAppConfigInfo.Element("ServiceModules").Elements("ServiceModule").Single(o => o.Attribute("Name").Value == this.ServiceModuleName);
                    if (nameTypeElement.Attribute("Disabled") != null)
                        isDisabled = bool.Parse(nameTypeElement.Attribute("Disabled").Value);

                    if (!nameTypeElement.Elements("Instance").Any())
                        useDefaultInstance = true;   // use a default instance
                }

                if ( isDisabled )
                {
                    Log.Warn("Service module [{0}] is marked as disabled in {1} config file and WILL NOT be loaded.", this.ServiceModuleName, owningServiceApp.AppConfigFileName);
                    return false;
                }

                // Assume a default instance
                string instanceName = "default";

                // If a service module instance is not configured
                if (useDefaultInstance)
                {
                    // Create an instance of the service module, and initialize it.
                    ServiceModuleInstance o = new ServiceModuleInstance(this, instanceName );
                    o.InitializeServiceModuleInstance(null);
                    Instances.Add(o);
                }
                else
                {
                    // Loop through the instances in the configuration file
                    foreach (XElement element in nameTypeElement.Elements("Instance"))
                    {
                        if (element.Attribute("Name") != null)
                            instanceName = element.Attribute("Name").Value;
                        else
                            instanceName = "default";

                        if (Instances.Any(o => o.InstanceName.Equals(instanceName, StringComparison.OrdinalIgnoreCase)))
                        {
                            // Instance name already in use.
                            Log.Warn("Service module instance name [{0}:{1}] is already in use - skipping...", this.ServiceModuleName, instanceName );
                        }
                        else
                        {
                            // Create an instance of the service module, and initialize it.
                            ServiceModuleInstance o = new ServiceModuleInstance(this, instanceName);
                            o.InitializeServiceModuleInstance(element);
                            Instances.Add(o);
                        }
                    }
                }

                Log.Info("Initialized service module => {0}", ServiceModuleName );
                return true;
            }
            catch (Exception ex)
            {
                Log.LogException( string.Format("Initialize [{0}]", ServiceModuleName ), ex );
                return false;
            }
        }
    }
}
