using System;
using System.Diagnostics;
using System.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using Melbevia.Retail.IntegrationAgent.Platform.Configuration;

namespace Melbevia.Retail.IntegrationAgent.Platform
{
    /// <summary>
    /// The logging factory is the main entry points for all logging related activities
    /// </summary>
    public class LoggingFactory
    {
        /// <summary>
        /// The default provider assembly used for logging providers.
        /// </summary>
        private const string s_DefaultProviderAssembly = "CorePlatform";

        /// <summary>
        /// The default provider type
        /// </summary>
        private const string s_DefaultProviderType = "Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net.Log4NetLoggingProvider";

        /// <summary>
        /// Flag indicating if logging has been enabled.
        /// </summary>
        private static bool s_LoggingEnabled;

        /// <summary>
        /// Handle to the default logging provider.
        /// </summary>
        private static ILoggingProvider s_LoggingProvider;

        /// <summary>
        /// Gets the logging provider.
        /// </summary>
        /// <returns></returns>
        private static ILoggingProvider GetLoggingProvider()
        {
            return GetLoggingProvider(s_DefaultProviderAssembly,
                                           s_DefaultProviderType);
        }

        /// <summary>
        /// Gets the logging provider.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static ILoggingProvider GetLoggingProvider(string assemblyName,
                                                        string typeName)
        {
            if (s_LoggingProvider == null)
            {
                Assembly externalAssembly = Assembly.Load(assemblyName);
                s_LoggingProvider = externalAssembly.CreateInstance(typeName) as ILoggingProvider;
            }

            return s_LoggingProvider;

        }

        /// <summary>
        /// Initializes the logging from the log4net section of the application's config file.
        /// </summary>
        /// <returns></returns>
        public static bool InitializeLogging()
        {
            bool result = true;
            if (s_LoggingEnabled == false)
            {
                GetLoggingProvider();
                if (s_LoggingProvider == null)
                {
                    throw new LoggingException("Logging provider {0}, {1} not found.",
                                               s_DefaultProviderAssembly,
                                               s_DefaultProviderType);
                }
                result = s_LoggingProvider.InitializeLogging();
                s_LoggingEnabled = result;
            }

            return result;
        }

        /// <summary>
        /// Initializes logging for the specified logging provider in the specified assembly.
        /// </summary>
        /// <param name="assemblyName">The assemblyname.</param>
        /// <param name="providerName">Name of the logging provider.</param>
        /// <param name="config">The configurator.</param>
        /// <exception cref="LoggingException">Thrown in case of general, "no specialization" logging exceptions.</exception>
        public static bool InitializeLogging(string assemblyName, 
                                             string providerName,
                                             IConfigurator config)
        {
            GetLoggingProvider(assemblyName,
                                           providerName);

            if (s_LoggingProvider != null)
            {
                bool result = true;
                if (s_LoggingEnabled == false)
                {
                    result = s_LoggingProvider.InitializeLogging(config);
                    s_LoggingEnabled = result;
                }
                return result;
            }
            else
            {
                throw new LoggingException("Logging provider {0}, {1} not found.",
                    assemblyName,
                    providerName);
            }

        }

        /// <summary>
        /// Gets the specified logger.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <returns></returns>
        public static ILogger GetLogger(string moduleName)
        {
            return GetLoggingProvider().GetLogger(moduleName);
        }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <returns></returns>
        public static ILogger GetLogger()
        {
            string moduleName = "UNKNOWN";
            try
            {
                StackTrace stacktrace = new StackTrace(1, false);
                
                if (stacktrace.FrameCount > 0)
                {
                    moduleName = stacktrace.GetFrame(0).GetMethod().DeclaringType.Name;
                }
            }
            catch (SecurityException e)
            {
                Debug.WriteLine(String.Format("Error getting logger for class name {0}.", e.ToString()));
            }

            return GetLogger(moduleName);
        }

        /// <summary>
        /// Formats the logging message with the specified message ID as a prefix.
        /// </summary>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        public static string FormatLoggingMessage(int messageId, string messageText, Object[] args)
        {
            string message = "(" + messageId.ToString() + ") ";

            if (args != null)
            {
                try
                {
                    message += String.Format(messageText, args);
                }
                catch (FormatException)
                {
                    message += messageText + " [FORMATTING ERROR]";
                }
            }
            else
            {
                message += messageText;
            }
            return message;
        }
    } 
}
