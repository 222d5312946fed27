using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// A CounterPoint company of a top level directory: its entry in Companies.xml, its database
    /// connection (Companies.ini) and its serial number (Registration.ini)
    /// </summary>
    public class Company : ICompany
    {
        private readonly IServiceModuleContext _serviceModuleContext;

        public Company(string companyAlias, IServiceModuleContext serviceModuleContext)
        {
            _serviceModuleContext = serviceModuleContext;
            CompanyAlias = companyAlias;
            DbVersion = string.Empty;
            Features = new Dictionary<string, bool>
            {
                { CompaniesXml.CustomerConnectFlagAttr, false },
                { CompaniesXml.SmartAlertsFlagAttr, false },
                { CompaniesXml.NROIntegrationFlagAttr, false }
            };
        }

        public int SiteType { get; set; }

        public string StoreQuery { get; set; }

        public string StoreInfoQuery { get; set; }

        /// <summary>
        /// The product properties (top level dir, company alias, db version) as a serialized list of dictionaries
        /// </summary>
        public string SerializedProperties
        {
            get
            {
                var properties = new SerializableDictionary<string, string>
                {
                    { ProductPropertyKeys.TopLevelDir, TopLevelDir },
                    { ProductPropertyKeys.CompanyAlias, CompanyAlias },
                    { ProductPropertyKeys.DbVersion, DbVersion }
                };
                using (var stringWriter = new StringWriter())
                {
                    new XmlSerializer(typeof(List<SerializableDictionary<string, string>>)).Serialize(stringWriter, new List<SerializableDictionary<string, string>> { properties });
                    return stringWriter.ToString();
                }
            }
        }

        public string CompanyAlias { get; set; }

        public string CompanyName { get; set; }

        public string SerialNumber { get; set; }

        public string TopLevelDir { get; set; }

        public IDbConnectionInfo ConnectionInfo { get; set; }

        public string ConnectionString
        {
            get { return ConnectionInfo != null ? ConnectionInfo.ConnectionString : string.Empty; }
        }

        public string DbVersion { get; private set; }

        public bool IsHub
        {
            get { return ServerRole == ServerRoleType.MultiSiteHub || ServerRole == ServerRoleType.MultiSiteHubAndRemote; }
        }

        public ServerRoleType ServerRole { get; private set; }

        public Dictionary<string, bool> Features { get; set; }

        /// <summary>
        /// Configures the company from its &lt;Company&gt; element in Companies.xml (name and feature flags)
        /// </summary>
        /// <param name="configElem">XML configuration</param>
        public void Configure(XElement configElem)
        {
            var nameAttr = configElem.Attribute(CompaniesXml.NameAttr);
            if (nameAttr != null)
            {
                CompanyName = nameAttr.Value;
            }

            foreach (var featureName in Features.Keys.ToList())
            {
                var featureAttr = configElem.Attribute(featureName);
                if (featureAttr != null)
                {
                    Features[featureName] = (bool)featureAttr;
                }
            }
        }

        /// <summary>
        /// Updates company information: a single site's company runs stand-alone, the companies of
        /// other site types are remotes
        /// </summary>
        public void UpdateInfo()
        {
            ServerRole = SiteType == (int)CounterPointSiteType.Single ? ServerRoleType.StandAlone : ServerRoleType.MultiSiteRemote;
            _serviceModuleContext.GetLogger().Debug("Company [{0}] of [{1}] runs as {2}", CompanyAlias, TopLevelDir, ServerRole);
        }
    }
}
