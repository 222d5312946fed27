/*
 * Starts the update controller. It checks that a package ID argument is present and that the
 * executable runs from inside a Temp\Updates folder. Next it hooks AssemblyResolve so that
 * dependencies load from resources embedded in this executable. Only then does it run
 * UpdateControllerApp for the parsed package ID. Any exception in Main, including one from a
 * malformed GUID, is printed to the console and not rethrown.
 */
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Melbevia.Retail.IntegrationAgent.Updater;
namespace Melbevia.Retail.IntegrationAgent.Updater
{
    public class Program
    {
        /// <summary>
        /// Assemblies already loaded from resources, keyed by simple name. Each one is loaded from
        /// bytes once, and repeated requests get the same instance.
        /// </summary>
        static Dictionary<string, Assembly> libs = new Dictionary<string, Assembly>();
        public static void Main(string[] args)
        {
            try
            {
                if (args.Count() < 1)
                {
                    Console.WriteLine("USAGE:\n\tUpdateController <Package ID>");
                    return;
                }
                var updateControllerLaunchLocation = Assembly.GetEntryAssembly().Location;
                var updateControllerFileName = Path.GetFileName(updateControllerLaunchLocation);
                var updaterApplicationDirectoryName = Path.Combine("Temp", "Updates");
                // LastIndexOf is negative only when Temp\Updates followed by the executable's own
                // file name appears nowhere in the launch path.
                if (updateControllerLaunchLocation.LastIndexOf(Path.Combine(updaterApplicationDirectoryName, updateControllerFileName)) < 0)
                {
                    Console.WriteLine("{0} must be run from the {1} directory.\n\nThis is typically not run manually but is instead launched by the Integration Agent service.",
                        updateControllerFileName,
                        updaterApplicationDirectoryName);
                    return;
                }
                AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
                var packageId = new Guid(args[0]);
                Run(packageId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateController: Exception: {0}", ex.Message);
            }
        }
        // Mono loads the types a method uses (UpdateControllerApp and its fields' types from CorePlatform) when it
        // compiles the method: they are used here, after Main has hooked up the embedded assemblies.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Run(Guid packageId)
        {
            var updateControllerApp = new UpdateControllerApp(packageId);
            updateControllerApp.Run();
        }
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var dllName = new AssemblyName(args.Name).Name;
            if (libs.ContainsKey(dllName))
            {
                return libs[dllName];
            }
            // A name such as Foo, Version=... is reduced to Foo and looked up as
            // Melbevia.Retail.IntegrationAgent.Updater.Embedded_Assemblies.Foo.dll. Returning null
            // when no resource matches leaves the load to fail as it normally would.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Program).Namespace + ".Embedded_Assemblies." + dllName + ".dll"))
            {
                if (stream == null)
                {
                    return null;
                }
                // Reads the whole resource in one call, with its length cast to int.
                byte[] assemblyData = new BinaryReader(stream).ReadBytes((int)stream.Length);
                var assembly = Assembly.Load(assemblyData);
                libs[dllName] = assembly;
                return assembly;
            }
        }
    }
}
