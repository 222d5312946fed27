/*
 * Holds two settings, a web service URI and a whole-minute interval, plus string constants whose
 * values match those two property names.
 */
namespace Melbevia.Retail.CounterPointCore {
    internal class CounterPointCoreConfig {
        public string IntegrationAgentWebServiceUri { get; set; }
        public int FeatureCheckMinutes { get; set; }
    }

    /// <summary>
    /// Has only constants and no instance members, so it is never instantiated to hold values.
    /// </summary>
    internal class CounterPointCoreConfigXml {
        public const string IntegrationAgentWebServiceUriElem = "IntegrationAgentWebServiceUri";
        public const string FeatureCheckMinutesElem = "FeatureCheckMinutes";

    }
}
