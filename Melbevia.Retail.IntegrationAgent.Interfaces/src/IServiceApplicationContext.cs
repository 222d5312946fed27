/*
 * Gives a hosted application its view of the host: global context, name, version, configuration
 * XML, logger and directories, plus calls that register package handlers by type name and system
 * message processors.
 */
#region Using directives

using System;
using System.Xml.Linq;

#endregion

namespace Melbevia.Retail.IntegrationAgent
{
    public interface IServiceApplicationContext
    {
        void SetApplicationVariable(string key, string value);

        /// <summary>
        /// This overload takes another application's name, so the variable is stored under that
        /// name rather than the caller's own.
        /// </summary>
        void SetApplicationVariable(string serviceAppName, string key, string value);

        string GetApplicationVariable(string key);

        string GetApplicationVariable(string serviceAppName, string key);

        IGlobalContext GlobalContext { get; }

        Version Version { get; }

        string AppName { get; }

        XElement ConfigurationXml { get; }

        IRetailLogger Log { get; }

        IRetailLogger GetLogger();

        object Configuration { get; set; }

        string TempDirectory { get; }

        string ServiceAppBinDirectory { get; }

        void RegisterPackageHandler(string packageTypeName, IPackageHandler packageHandler);

        void RegisterSystemMessageProcessor(ISystemMessageProcessor systemMessageProcessor);

        ISystemMessageResult CreateSystemMessageResult(bool isSuccess, string result);
    }
}
