/*
 * Element name read from instance config to override the web service URI.
 */
namespace Melbevia.Retail.CounterPointCore
{
    internal class InstanceConfigXml
    {
        public const string IntegrationAgentWebServiceUriElem = "IntegrationAgentWebServiceUri";
    }
}
