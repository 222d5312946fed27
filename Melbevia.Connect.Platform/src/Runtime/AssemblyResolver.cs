namespace Melbevia.Platform.Runtime {
    using System;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Reflection;
    using System.IO;


    /// <summary>
    /// This class hooks the default assemblyResolve event of the appDomain and
    /// attempts to redirect any requests to a MelbeviaPlatformBasePath folder.
    /// </summary>
    public class AssemblyResolver {

        private static string s_Path = string.Empty;

        /// <summary>
        /// make it out of reach
        /// </summary>
        private AssemblyResolver() {
        }

        public static void InitializePlatformBasePath() {
        }

        // Hook the Assembly resolver event 
        // Signal the event manager to handle an assembly resolution request
        // and look at the dll's location provided.
        // If the file there exists and we are able to load the dll, 
        // hand it back to the appDomain ...
        // otherwise catch any exceptions and give up

        private static void InjectHook() {

            AppDomain currentDomain = AppDomain.CurrentDomain;
            currentDomain.AssemblyResolve += new ResolveEventHandler(ResolveEventHandler);
        }

        public static void Initilize(string path) {
        }

        private static Assembly ResolveEventHandler(object sender, ResolveEventArgs args) {

            Assembly retAssembly;

            string refAssemblyName = args.Name;
            if (refAssemblyName.IndexOf(",") != -1) {
                // this must be a short name only
                refAssemblyName = refAssemblyName.Substring(0, refAssemblyName.IndexOf(","));
            }
                // if this has a version number substring it out.

            string fullName = s_Path;
            if (!s_Path.EndsWith("\\")) {
                fullName = fullName + "\\";
            }
            fullName = fullName + refAssemblyName + ".dll";

            if (fullName.IndexOf("resources.dll") != -1) {
                Trace.WriteLine("ASSEMBLY_RESOLVER : Skipping resource dll's for now.");
                return null;
            }
            try {
                // first get ALL loaded assemblies and check if we have not already loaded this ...
                foreach (System.Reflection.Assembly ass in AppDomain.CurrentDomain.GetAssemblies()) {
                    string loadName = ass.FullName;

                    // this information here includes full points blah blah blah, check for a substring
                    if (loadName.IndexOf(",") != -1) {
                        loadName = loadName.Substring(0, loadName.IndexOf(","));

                    }

                    if (loadName == refAssemblyName) {
                        return ass;
                    }
                }

                // if we have made it this far, we havent ... so we should go get this class from somewhere ...
                
                retAssembly = Assembly.LoadFrom(fullName);
            } catch (FileNotFoundException fnfe) {
                Trace.WriteLine("ASSEMBLY_RESOLVER : ASSEMBLY NOT FOUND " + args.Name);
                Trace.WriteLine("ASSEMBLY_RESOLVER : ASSEMBLY NOT FOUND - " + fullName);
                throw fnfe;
            } catch (Exception e) {
                throw e;
            }

            Trace.WriteLine("ASSEMBLY_RESOLVER : ASSEMBLY REDIRECTED : " + fullName);
            return retAssembly;
        }
    }
}
