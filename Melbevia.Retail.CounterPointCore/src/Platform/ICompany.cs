using System.Collections.Generic;
using System.Xml.Linq;

namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// Company information
    /// </summary>
    public interface ICompany
    {
        /// <summary>
        /// Gets or sets a value indicating the type of site.
        /// </summary>
        int SiteType { get; set; }

        /// <summary>
        /// Gets or sets a query used to look up store information
        /// needed to create store Id.
        /// </summary>
        string StoreQuery { get; set; }

        /// <summary>
        /// Gets or sets a query used to look up
        /// store information.
        /// </summary>
        string StoreInfoQuery { get; set; }

        /// <summary>
        /// Store info as serialized list of dictionaries
        /// </summary>
        string SerializedProperties { get; }

        /// <summary>
        /// Gets alias for company
        /// </summary>
        string CompanyAlias { get; set; }

        /// <summary>
        /// Gets company name
        /// </summary>
        string CompanyName { get; set; }

        /// <summary>
        /// Gets serial number
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Get directory that console app belongs to
        /// </summary>
        string TopLevelDir { get; set; }

        /// <summary>
        /// Database connection information
        /// </summary>
        IDbConnectionInfo ConnectionInfo { get; set; }

        /// <summary>
        /// Database connection string
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Gets db version number for the company
        /// </summary>
        string DbVersion { get; }

        /// <summary>
        /// Gets a value indicating whether the company is a hub
        /// </summary>
        bool IsHub { get; }

        /// <summary>
        /// Gets the server role of the company
        /// </summary>
        ServerRoleType ServerRole { get; }

        /// <summary>
        /// features
        /// </summary>
        Dictionary<string, bool> Features { get; set; }

        /// <summary>
        /// Configures company
        /// </summary>
        /// <param name="configElem">XML configuration</param>
        void Configure(XElement configElem);

        /// <summary>
        /// Updates company information
        /// </summary>
        void UpdateInfo();
    }
}
