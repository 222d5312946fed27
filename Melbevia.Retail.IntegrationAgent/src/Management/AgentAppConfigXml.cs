using Melbevia.Retail.IntegrationAgent.Platform;

namespace Melbevia.Retail.IntegrationAgent.Management
{
    /// <summary>
    /// Defines schema for Melbevia Integration Agent Config XML used by service applications for registration.
    /// This includes service application registration (IF service app configured within IA) and basic
    /// configuration items for service application, service module and policy.
    /// </summary>
    internal class AgentAppConfigXml
    {
        public const string RootElem = "IntegrationAgentApp";
        public const string AppDisabledAtt = "Disabled";
        public const string AppConfigElem = "Config";

        public AgentAppConfigXml()
        {
        }
    }
}
