#region Using directives

using System;

#endregion

namespace Melbevia.Retail.IntegrationAgent
{
    #region ServiceApplicationAttribute Class

    /// <summary>
    /// Marks the IServiceApplication class that the agent discovers, loads and starts under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceApplicationAttribute : Attribute
    {
        public ServiceApplicationAttribute(string serviceApplicationName)
        {
            this.ServiceApplicationName = serviceApplicationName;
        }

        #region Properties

        public string ServiceApplicationName { get; private set; }

        #endregion
    }

    #endregion

    #region ServiceModuleAttribute Class

    /// <summary>
    /// Marks an IServiceModule class that the agent discovers and runs within its service application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceModuleAttribute : Attribute
    {
        public ServiceModuleAttribute(string serviceModuleName)
        {
            this.ServiceModuleName = serviceModuleName;
        }

        #region Properties

        public string ServiceModuleName { get; private set; }

        #endregion
    }

    #endregion
}
