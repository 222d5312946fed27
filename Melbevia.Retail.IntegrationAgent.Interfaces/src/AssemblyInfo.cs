#region Using directives

using System;

#endregion

namespace Melbevia.Retail.IntegrationAgent
{
    #region ServiceApplicationReferenceAttribute Class

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ServiceApplicationReferenceAttribute : Attribute
    {
        public ServiceApplicationReferenceAttribute(string serviceApplicationName)
        {
            this.ServiceApplicationName = serviceApplicationName;
        }

        #region Properties

        public string ServiceApplicationName { get; private set; }

        #endregion
    }

    #endregion

    #region ServiceApplicationDependencyAttribute Class

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ServiceApplicationDependencyAttribute : Attribute
    {
        public ServiceApplicationDependencyAttribute(params string[] dependencyServiceApplicationNames)
        {
            this.DependencyServiceApplicationNames = dependencyServiceApplicationNames;
        }

        #region Properties

        public string[] DependencyServiceApplicationNames { get; private set; }

        #endregion
    }

    #endregion
}
