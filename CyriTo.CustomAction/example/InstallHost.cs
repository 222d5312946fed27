/*
 * Does the installer host's part for an Installer class custom action, as a setup project's
 * InstallUtilLib does on Windows: Mono's installutil.exe takes no custom action data and leaves
 * Installer.Context null. This puts "assemblypath" and the custom action data (/UILevel=n) into
 * the install context, then runs the install steps in installutil's order (OnBeforeInstall,
 * Install, OnAfterInstall; Mono's Installer.Install does not raise the events itself).
 * Usage: mono InstallHost.exe <custom action assembly> /UILevel=<n>
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

class InstallHost
{
    static void Main(string[] args)
    {
        string assemblyPath = Path.GetFullPath(args[0]);
        foreach (Type type in Assembly.LoadFrom(assemblyPath).GetTypes())
        {
            RunInstallerAttribute runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if ((runInstaller == null) || !runInstaller.RunInstaller || !type.IsSubclassOf(typeof(Installer)))
            {
                continue;
            }

            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = assemblyPath;
            for (int i = 1; i < args.Length; i++)
            {
                string[] data = args[i].TrimStart('/').Split(new char[] { '=' }, 2);
                installer.Context.Parameters[data[0]] = (data.Length > 1) ? data[1] : string.Empty;
            }

            IDictionary stateSaver = new Hashtable();
            Invoke(installer, "OnBeforeInstall", stateSaver);
            installer.Install(stateSaver);
            Invoke(installer, "OnAfterInstall", stateSaver);
        }
    }

    static void Invoke(Installer installer, string method, IDictionary stateSaver)
    {
        typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { stateSaver });
    }
}
