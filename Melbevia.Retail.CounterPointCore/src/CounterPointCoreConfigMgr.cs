/*
 * Builds the module's runtime configuration. LoadConfig starts from built-in defaults for the
 * integration agent web service URI and the feature check minutes. It then overrides each value
 * from a matching child element of the module's instance config XML, but only when that element is
 * present and non-empty. Every choice is logged. A failure is logged through LogException rather
 * than rethrown, so Config can be left with only some overrides applied. Config stays null until
 * LoadConfig runs.
 */
using System;
using System.Text;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    public class CounterPointCoreConfigMgr
    {
        #region Constants
        internal const string IntegrationAgentWebServiceUriDefault = @"http://integration-agent.example/IntegrationAgent/Services/IntegrationAgent.asmx";
        /// <summary>
        /// Default for FeatureCheckMinutes; 360 minutes equals six hours.
        /// </summary>
        internal const int FeatureCheckMinutesDefault = 360;
        #endregion

        IServiceModuleContext _serviceModuleContext;

        #region Properties

        internal CounterPointCoreConfig Config { get; set; }

        #endregion

        public CounterPointCoreConfigMgr(IServiceModuleContext serviceModuleContext)
        {
            _serviceModuleContext = serviceModuleContext;
        }

        public void LoadConfig()
        {
            try
            {
                Log.Info("Configuring {0} service module", _serviceModuleContext.ServiceModuleName);

                // A new config object is made on every call, so values from an earlier load are
                // dropped before the defaults are set.
                Config = new CounterPointCoreConfig();

                Config.IntegrationAgentWebServiceUri = IntegrationAgentWebServiceUriDefault;
                Config.FeatureCheckMinutes = FeatureCheckMinutesDefault;

                Log.Info(@"Integration Agent Web Service URI - Default is [{0}]", Config.IntegrationAgentWebServiceUri);
                Log.Info(@"Feature Check Minutes - Default is [{0}]", Config.FeatureCheckMinutes);

                var instanceConfig = _serviceModuleContext.InstanceConfig;
                
                // With no instance config, both defaults stay in place.
                if (instanceConfig != null)
                {
                    var integrationAgentWebServiceUriElem = instanceConfig.Element(InstanceConfigXml.IntegrationAgentWebServiceUriElem);

                    if (integrationAgentWebServiceUriElem != null)
                    {
                        // An empty element keeps the default and only logs a warning.
                        if (!String.IsNullOrEmpty(integrationAgentWebServiceUriElem.Value))
                        {
                            Config.IntegrationAgentWebServiceUri = integrationAgentWebServiceUriElem.Value;
                            Log.Info(@"Integration Agent Web Service URI - Overriding to [{0}]", Config.IntegrationAgentWebServiceUri);
                        }
                        else
                        {
                            Log.Warn("<{0}> tag specified, but does not contain a value!", InstanceConfigXml.IntegrationAgentWebServiceUriElem);
                        }
                    }

                    // This element name is written as a literal here, not as an InstanceConfigXml
                    // constant like the URI element.
                    var featureCheckMinutesElem = instanceConfig.Element("FeatureCheckMinutes");

                    if (featureCheckMinutesElem != null)
                    {
                        if (!String.IsNullOrEmpty(featureCheckMinutesElem.Value))
                        {
                            // Convert.ToInt32 throws on non-numeric text such as "abc". The catch
                            // below then logs it, leaving any URI override already applied and the
                            // default minutes in place.
                            Config.FeatureCheckMinutes = Convert.ToInt32(featureCheckMinutesElem.Value);
                            Log.Info(@"Feature Check Minutes - Overriding to [{0}]", Config.FeatureCheckMinutes);
                        }
                        else
                        {
                            Log.Warn("<{0}> tag specified, but does not contain a value!", "FeatureCheckMinutes");
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
                LogException("LoadConfig:", ex);
            }
        }

        #region Logging
        private IRetailLogger Log
        {
            get { return _serviceModuleContext.GetLogger(); }
        }

        /// <summary>
        /// Builds one error line from the message plus each nested InnerException message,
        /// outermost first, e.g. "LoadConfig: Exception:A InnerException:B".
        /// </summary>
        private void LogException(string message, Exception exception)
        {
            var errorMessage = new StringBuilder(message);
            errorMessage.Append(" Exception:");
            errorMessage.Append(exception.Message);
            var inner = exception.InnerException;
            while (inner != null)
            {
                errorMessage.Append(" InnerException:");
                errorMessage.Append(inner.Message);
                inner = inner.InnerException;
            }
            Log.Error(errorMessage.ToString());
        }
        #endregion
    }
}
