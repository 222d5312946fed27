/*
 * Prepares an app domain. Initialize hooks assembly resolution and unhandled-exception reporting,
 * and ensures the event log source exists. Assemblies the runtime cannot locate are loaded from
 * resources embedded in the executing assembly and cached by simple name. Resolution failures and
 * unhandled exceptions are written to the Application event log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Melbevia.Retail.IntegrationAgent.Runtime
{    
    internal class AppDomainBootstrapper : MarshalByRefObject
    {        
        internal const string EventLogSourceName = "Melbevia Integration Agent";

        static Dictionary<string, Assembly> libs = new Dictionary<string, Assembly>();

        /// <summary>
        /// A null lease keeps this cross-domain object reachable for the life of the domain instead
        /// of letting its remoting lease expire.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        internal void Initialize()
        {
            AppDomain appDomain = AppDomain.CurrentDomain;
            appDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            appDomain.UnhandledException += new UnhandledExceptionEventHandler(appDomain_UnhandledException);            

            if (!EventLog.SourceExists(EventLogSourceName))
                EventLog.CreateEventSource(EventLogSourceName, "Application");            
        }
        
        internal static void appDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {                      
        	string msg = String.Format("Unhandled exception: App domain={0}, Error={1}", AppDomain.CurrentDomain.FriendlyName, e.ExceptionObject.ToString());
        	EventLog.WriteEntry(EventLogSourceName, msg, EventLogEntryType.Error);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            string dllName = assemblyName.Name;
            if (libs.ContainsKey(dllName))
                return libs[dllName];
            else
            {
                try
                {
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(AgentRuntimeApp).Namespace + ".Embedded_Assemblies." + dllName + ".dll"))
                    {
                        if (stream != null)
                        {
                            byte[] buffer = new BinaryReader(stream).ReadBytes((int)stream.Length);
                            Assembly ass = Assembly.Load(buffer);
                            libs[dllName] = ass;
                            return ass;
                        }
                        else
                            return null;
                    }
                }
                catch (Exception ex)
                {
                    EventLog.WriteEntry(EventLogSourceName, ex.Message, EventLogEntryType.Error);
                    throw;
                }
            }
        }
    }
}
