/*
 * Runs the CyriTo installer custom action against a fake Program Files folder under the temp path.
 * That folder holds the agent's Install and Bin/CounterPointCore folders and a
 * HostedServiceAppSettings.config that gives a top-level dir and a company alias. The test points
 * the process environment at the folder, calls Install and then the protected OnAfterInstall with
 * the same state, and reads back the Companies.xml the action wrote.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using CyriTo.CustomAction;
using Xunit;

public class CyriToCustomActionTests
{
    // A silent install (UILevel=2) writes Companies.xml from the CounterPoint hosted-app settings.
    [Fact]
    public void SilentInstallWritesCompaniesXmlFromHostedAppSettings()
    {
        string programFiles = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // The agent and CounterPoint folders sit side by side under the fake Program Files folder.
        string agentDir = Path.Combine(programFiles, "Melbevia Systems", "Integration Agent");
        string settingsDir = Path.Combine(programFiles, "Melbevia Systems", "CounterPoint", "HostedApps");
        Directory.CreateDirectory(Path.Combine(agentDir, "Install"));
        Directory.CreateDirectory(Path.Combine(agentDir, "Bin", "CounterPointCore"));
        Directory.CreateDirectory(settingsDir);
        File.WriteAllText(Path.Combine(settingsDir, "HostedServiceAppSettings.config"),
            "<appSettings><add key='topLevelDir' value='C:\\CPSQL\\TopLevel'/><add key='companyAlias' value='DEMO'/></appSettings>");
        // Setting the variable to null removes it from this process's environment, which leaves
        // ProgramFiles as the only Program Files path set; the change lasts for the rest of the
        // process.
        Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
        Environment.SetEnvironmentVariable("ProgramFiles", programFiles);

        // The installer host's part: custom action data in the context, then the install steps.
        CyriToCustomAction action = new CyriToCustomAction();
        action.Context = new InstallContext();
        action.Context.Parameters["UILevel"] = "2";
        // assemblypath is the custom action's own assembly location.
        action.Context.Parameters["assemblypath"] = typeof(CyriToCustomAction).Assembly.Location;
        IDictionary state = new Hashtable();
        action.Install(state);
        // OnAfterInstall is protected on Installer, so it is found through NonPublic | Instance
        // and invoked with the state dictionary Install filled.
        typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(action, new object[] { state });

        // TopLevelDir is a child of the file's root element.
        XElement dir = XElement.Load(Path.Combine(agentDir, "Bin", "CounterPointCore", "Companies.xml")).Element("TopLevelDir");
        Assert.Equal("C:\\CPSQL\\TopLevel", (string)dir.Attribute("Path"));
        Assert.Equal("0", (string)dir.Attribute("Type"));
        XElement company = dir.Element("Companies").Element("Company");
        Assert.Equal("DEMO", (string)company.Attribute("Alias"));
        // The explicit bool casts throw if an attribute is missing, so all three features must be
        // written, and all three must be true.
        Assert.True((bool)company.Attribute("CustomerConnect") && (bool)company.Attribute("SmartAlerts") && (bool)company.Attribute("NROIntegration"));
    }
}
