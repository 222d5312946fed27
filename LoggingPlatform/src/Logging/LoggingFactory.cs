using System;
using System.Diagnostics;
using System.Security;
using System.Reflection;
using System.IO;
using Melbevia.Platform.Configuration;
using System.Runtime.CompilerServices;

namespace Melbevia.Platform.Logging
{
    /// <summary>
    /// The logging factory is the main entry points for all logging related activities
    /// </summary>
    public class LoggingFactory
    {
        /// <summary>
        /// The default provider assembly used for logging providers.
        /// </summary>
        private const string s_DefaultProviderAssembly = "LoggingPlatform";

        /// <summary>
        /// The default provider type
        /// </summary>
        private const string s_DefaultProviderType = "Melbevia.Platform.Logging.Log4Net.Log4NetLoggingProvider";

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
        /// Initializes logging using the specified config file name.
        /// </summary>
        /// <param name="configFileName">Name of the config file.</param>
        /// <returns></returns>
        public static bool InitializeLogging(string configFileName) 
        {
            bool result = true;
            if (s_LoggingEnabled == false)
            {
                result = InitializeLogging(s_DefaultProviderAssembly,
                                           s_DefaultProviderType,
                                           configFileName);
                s_LoggingEnabled = result;
            }

            return result;
        }
        /// <summary>
        /// Initializes logging using the report xml stream
        /// </summary>
        /// <param name="configStream">The config XML stream.</param>
        /// <returns></returns>
        public static bool InitializeLogging(Stream configStream)
        {
            bool result = true;
            if (s_LoggingEnabled == false)
            {
                result = InitializeLogging(s_DefaultProviderAssembly,
                                           s_DefaultProviderType,
                                           configStream);
                s_LoggingEnabled = result;
            }

            return result;
        }
        
        /// <summary>
        /// Initializes the logging.
        /// </summary>
        /// <returns></returns>
        public static bool InitializeLogging()
        {
            bool result = true;
            if (s_LoggingEnabled == false)
            {
                result = InitializeLogging(s_DefaultProviderAssembly,
                                           s_DefaultProviderType);
                s_LoggingEnabled = result;
            }

            return result;
        }

        /// <summary>
        /// Initializes logging using the specified config file name for the specified loging provider in the specified assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="configFileName">Name of the config file.</param>
        /// <returns></returns>
        /// <exception cref="LoggingException">Thrown in case of general, "no specialization" logging exceptions.</exception>
        public static bool InitializeLogging(string assemblyName,
                                              string providerName,
                                              string configFileName)
        {
            GetLoggingProvider(assemblyName,
                                           providerName);

            if (s_LoggingProvider != null)
            {
                bool result = true;
                if (s_LoggingEnabled == false)
                {
                    result = s_LoggingProvider.InitializeLogging(configFileName);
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
        /// Initializes logging using the specified XML in a stream for the specified logging provider in the specified assembly.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="providerName">Name of the provider.</param>
        /// <param name="configStream">The config XML stream.</param>
        /// <returns></returns>
        /// <exception cref="LoggingException">Thrown in case of general, "no specialization" logging exceptions.</exception>
        public static bool InitializeLogging(string assemblyName,
                                                    string providerName,
                                                    Stream configStream)
        {
            GetLoggingProvider(assemblyName,
                                           providerName);

            if (s_LoggingProvider != null)
            {
                bool result = true;
                if (s_LoggingEnabled == false)
                {
                    result = s_LoggingProvider.InitializeLogging(configStream);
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
        /// Initializes logging for the specified logging provider in the specified assembly.
        /// </summary>
        /// <param name="assemblyName">The assemblyname.</param>
        /// <param name="providerName">Name of the logging provider.</param>
        /// <exception cref="LoggingException">Thrown in case of general, "no specialization" logging exceptions.</exception>
        public static bool InitializeLogging(string assemblyName,
                                               string providerName)
        {
            GetLoggingProvider(assemblyName,
                                           providerName);

            if (s_LoggingProvider != null)
            {
                bool result = true;
                if (s_LoggingEnabled == false)
                {
                    result = s_LoggingProvider.InitializeLogging();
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
        /// Called in apps that already created logging through another cfg - e.g. Hardware extension
        /// passes local app logging variable into DLL
        /// </summary>
        /// <param name="alreadyInitialized"></param>
        public static void SharedInitialization(bool alreadyInitialized)
        {
            s_LoggingEnabled = alreadyInitialized;
        }

        /// <summary>
        /// Shuts down the logging subsystem.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ShutdownLogging()
        {
            s_LoggingEnabled = false;
            if (s_LoggingProvider != null)
            {
                s_LoggingProvider.Shutdown();
                s_LoggingProvider = null;
            }
        }

        /// <summary>
        /// Reports an informational message, althought it may include a warning/error/debug level as well
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void InfoMessage(string moduleName,
                                        LoggingLevel detailLevel,
                                        int messageId,
                                        string messageText,
                                        Object[] args)
        {
            if (s_LoggingProvider != null)
            {
                s_LoggingProvider.InfoMessage(moduleName,
                                              detailLevel,
                                              messageId,
                                              messageText,
                                              args);
            }
        }

        /// <summary>
        /// Reports a warning.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void WarningMessage(string moduleName,
                                          LoggingLevel detailLevel,
                                          int messageId,
                                          string messageText,
                                          Object[] args)
        {
            if (s_LoggingProvider != null)
            {
                s_LoggingProvider.WarningMessage(moduleName,
                                              detailLevel,
                                              messageId,
                                              messageText,
                                              args);
            }
        }
       
        /// <summary>
        /// Reports an error.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ErrorMessage(string moduleName,
                                          LoggingLevel detailLevel,
                                          int messageId,
                                          string messageText,
                                          Object[] args)
        {
            if (s_LoggingProvider != null)
            {
                s_LoggingProvider.ErrorMessage(moduleName,
                                              detailLevel,
                                              messageId,
                                              messageText,
                                              args);
            }
        }
        
        /// <summary>
        /// Reports a debugging message.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="detailLevel">The detail level.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageText">The message text.</param>
        /// <param name="args">The args.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void DebugMessage(string moduleName,
                                          LoggingLevel detailLevel,
                                          int messageId,
                                          string messageText,
                                          Object[] args)
        {
            if (s_LoggingProvider != null)
            {
                s_LoggingProvider.DebugMessage(moduleName,
                                              detailLevel,
                                              messageId,
                                              messageText,
                                              args);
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
        /// Gets the specified module.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns></returns>
        public static ILogger GetLogger(Type module)
        {
            return GetLoggingProvider().GetLogger(module.Name);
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

        /// <summary>
        /// If logging has been enabled by calling InitializeLogging, true will be returned. Otherwise, false will be returned. Note that third party applications may have loaded their
        /// own logging configuration, so it may be prudent for classes that are run as part of an assembly as opposed to running as a main EXE to have an overrideable method call to set LoggingEnabled.
        /// </summary>
        /// <value><c>true</c> if [logging enabled]; otherwise, <c>false</c>.</value>
        public static bool LoggingEnabled
        {
            get
            {
                return s_LoggingEnabled;
            }

        }


    } 
}
