/*
 * Routes system-message packages to per-application processors. The XML payload names the target
 * application in its root element, the command in a Command attribute and the arguments in a
 * Parameters child. The processor registered under that application name handles the message.
 * Every outcome, including a missing processor or a parse failure, is reported through
 * AgentServices.SetPackageProcessingStatus as a success flag plus a message. Packages arrive
 * through the queue inherited from PackageProcessorBase, so ProcessPackage runs on that queue's
 * worker thread, one package at a time.
 */
using System;
using Melbevia.Retail.IntegrationAgent.Platform;
using System.Collections.Generic;
using System.Xml.Linq;
using Melbevia.Connect;
using Melbevia.Connect.Services.Local;

namespace Melbevia.Retail.IntegrationAgent.Packages
{    
    public class SystemPackageProcessor : PackageProcessorBase
    {
        private IGlobalContext _globalContext;

        public const string SystemMsgPackageTypeName = "SystemMessage";

        private static ILogger _logger;

        /// <summary>
        /// Maps an application name to its processor. It is locked on itself because registration
        /// and lookup can run on different threads.
        /// </summary>
        [GuardedBy("self")]
        private Dictionary<string, ISystemMessageProcessor> _dict = new Dictionary<string, ISystemMessageProcessor>();
      
        public SystemPackageProcessor(IGlobalContext globalContext)
        {
            _globalContext = globalContext;
        }

        /// <summary>
        /// Ensures that a package type named SystemMessage exists in configuration, creating it
        /// only when the lookup returns null. Any failure is logged and otherwise ignored.
        /// </summary>
        internal void InitializeConfig()
        {
            try
            {
                ConfigurationServices configSvc = new ConfigurationServices();

                PackageType systemPkgTypeCfg = configSvc.GetPackageTypeByName(SystemMsgPackageTypeName);

                if (systemPkgTypeCfg == null)
                {
                    systemPkgTypeCfg = new PackageType();
                    systemPkgTypeCfg.Name = SystemMsgPackageTypeName;
                    configSvc.UpdatePackageType(systemPkgTypeCfg);
                }
            }            
            catch (Exception ex)
            {
                Log.Error("InitializeConfig: Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a key that is already present, so each key
        /// holds exactly one processor.
        /// </summary>
        public void RegisterSystemMessageProcessor(string systemMsgType, ISystemMessageProcessor processor)
        {
            lock (_dict)
            {
                _dict.Add(systemMsgType, processor);
            }
        }

        protected override void ProcessPackage(Package package)
        {
            try
            {                
                XElement rootEl = XElement.Parse(package.Payload);

                // The root element name is the lookup key. For a payload like <Sales
                // Command="Reset"><Parameters/></Sales>, the key is Sales and the command is
                // Reset. A missing Command attribute makes .Value throw, which lands in the catch
                // below and records a failed status with the exception message.
                string appName = rootEl.Name.ToString();                
                string sysMsgType = rootEl.Attribute("Command").Value;
                XElement parametersEl = parametersEl = rootEl.Element("Parameters");

                ISystemMessageProcessor msgProcessor = null;

                lock (_dict)
                {
                    if (_dict.ContainsKey(appName))
                        msgProcessor = _dict[appName];
                }

                if (msgProcessor != null)
                {
                    ISystemMessageResult result = msgProcessor.ProcessSystemMessage(sysMsgType, parametersEl);                    

                    // A null result from the processor counts as a failure with a fixed message.
                    if (result == null)
                        _globalContext.AgentServices.SetPackageProcessingStatus(package.PackageId, false, "Message could not be processed.");
                    else
                        _globalContext.AgentServices.SetPackageProcessingStatus(package.PackageId, result.IsSuccess, result.MessageResultString);
                }
                else
                    _globalContext.AgentServices.SetPackageProcessingStatus(package.PackageId, false, "System message processor not registered.");
            }
            catch (Exception ex)
            {                    
                _globalContext.AgentServices.SetPackageProcessingStatus(package.PackageId, false, ex.Message);
        }            
        }

        private static ILogger Log
        {
            get
            {
                if (_logger == null)
                    _logger = LoggingFactory.GetLogger();
                return _logger;
            }
        }
     }

    
    internal class ProcessSystemMessageResult : ISystemMessageResult
    {
        public bool IsSuccess { get; set; }

        public string MessageResultString { get; set; }
        
    }
}
