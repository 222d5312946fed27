/*
 * Defines the WCF data and service contracts for managing hosted service applications by name:
 * listing them, unloading one, and loading and starting one. Listed applications form a tree in
 * which each node carries a name, a version string, nested applications and modules.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Melbevia.Retail.IntegrationAgent.Contracts
{
    [DataContract]
    public class ServiceAppInfo
    {
        private IList<ServiceAppInfo> _serviceAppChildren = new List<ServiceAppInfo>();

        private IList<ServiceModuleInfo> _serviceModuleChildren = new List<ServiceModuleInfo>();

        [DataMember]
        public string ServiceAppName { get; set; }

        [DataMember]
        public string VersionString { get; set; }

        /// <summary>
        /// With no setter, deserialization must add items to the list already held in the field.
        /// </summary>
        [DataMember]
        public IList<ServiceAppInfo> ServiceAppChildren
        {
            get { return _serviceAppChildren; }
        }

        [DataMember]
        public IList<ServiceModuleInfo> ServiceModuleChildren
        {
            get { return _serviceModuleChildren; }
        }

        /// <summary>
        /// Deserialization skips constructors and field initializers, so this creates both lists
        /// before the collection members are filled.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _serviceAppChildren = new List<ServiceAppInfo>();
            _serviceModuleChildren = new List<ServiceModuleInfo>();
        }
    }

    [DataContract]
    public class ServiceModuleInfo
    {
        [DataMember]
        public string ServiceModuleName { get; set; }
    }

    [ServiceContract]
    public interface IServiceAppManager
    {
        [OperationContract]
        ServiceAppInfo[] GetServiceApplications();

        [OperationContract]
        void UnloadServiceApplication(string serviceApplicationName);

        [OperationContract]
        void LoadAndStartServiceApplication(string serviceApplicationName);
    }
}
