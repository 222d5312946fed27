/*
 * Drives the CounterPointCore service module and its Companies.ini manager against temp folders,
 * with the test ServiceModuleHost as the context. WriteCompaniesIni writes one company, DEMO,
 * whose connection string names a given database. ExecutionInstanceInfo reads the published
 * company list back from the host's variables. The first test initializes and starts the module,
 * checks what it publishes and writes, then rewrites the ini and calls Execute until the new
 * database shows. The second test feeds two versions of the ini straight to CompanyIniFileMgr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Melbevia.Retail.CounterPointCore;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Xunit;

public class CounterPointCoreServiceModuleTests
{
    /// <summary>
    /// The [Companies] section maps each alias to a name, and a section per alias carries
    /// ConnectionString and DBPassword; the first test expects the password merged into the
    /// connection string.
    /// </summary>
    static void WriteCompaniesIni(string topLevelDir, string database)
    {
        File.WriteAllText(Path.Combine(topLevelDir, "Companies.ini"),
            "[Companies]\r\nDEMO=Demo Company\r\n\r\n[DEMO]\r\nConnectionString=Data Source=127.0.0.1;Initial Catalog=" + database + ";User ID=sa\r\nDBPassword=secret\r\n");
    }

    /// <summary>
    /// The variable holds the XML form of a List&lt;SerializableDictionary&lt;string,
    /// string&gt;&gt;; each entry is copied into a plain Dictionary for the asserts.
    /// </summary>
    static List<Dictionary<string, string>> ExecutionInstanceInfo(ServiceModuleHost host)
    {
        // The one-key overload reads under the host's AppName, "CounterPointCore".
        string xml = host.GetApplicationVariable("ExecutionInstanceInfo");
        var list = (List<SerializableDictionary<string, string>>)new XmlSerializer(typeof(List<SerializableDictionary<string, string>>)).Deserialize(new StringReader(xml));
        return list.Select(d => new Dictionary<string, string>(d)).ToList();
    }

    // One refresh reads the companies of the top level dir named in Companies.xml, checks the features (the
    // licence server does not answer: they stay off), rewrites Companies.xml and publishes the company info and
    // the agent's site key list; a change to Companies.ini is picked up on the next run.
    [Fact]
    public void RefreshReadsTheCompaniesAndPublishesThemWithTheFeaturesOff()
    {
        // Layout: Bin/CounterPointCore is the module's bin directory and holds Companies.xml;
        // CPSQL is the top-level dir that holds the ini files.
        string root = Path.Combine(Path.GetTempPath(), "CounterPointCore.Tests." + Guid.NewGuid().ToString("N"));
        string bin = Path.Combine(root, "Bin", "CounterPointCore");
        string topLevelDir = Path.Combine(root, "CPSQL");
        Directory.CreateDirectory(bin);
        Directory.CreateDirectory(topLevelDir);
        WriteCompaniesIni(topLevelDir, "DemoGolf");
        // The serial number here is expected to become the company's Key and the site key below.
        File.WriteAllText(Path.Combine(topLevelDir, "Registration.ini"), "[Registration]\r\nSerialNumber=SN-1234\r\n");
        string companiesXml = Path.Combine(bin, "Companies.xml");
        // Companies.xml starts with no feature attributes; after the refresh, the module is
        // expected to write all three as False.
        new XElement("TopLevelDirectories", new XElement("TopLevelDir", new XAttribute("Path", topLevelDir), new XAttribute("Type", 0),
            new XElement("Companies", new XElement("Company", new XAttribute("Alias", "DEMO"), new XAttribute("Name", "Demo Company"))))).Save(companiesXml);
        var host = new ServiceModuleHost(bin, XElement.Parse(
            "<Instance><IntegrationAgentWebServiceUri>http://127.0.0.1:9/IntegrationAgent/Services/IntegrationAgent.asmx</IntegrationAgentWebServiceUri></Instance>"));
        var module = new CounterPointCoreServiceModule();

        Assert.True(module.Initialize(host));
        Assert.True(module.Start());
        try
        {
            // Assert.Single also fails if the refresh published more or fewer than one company.
            var company = Assert.Single(ExecutionInstanceInfo(host));
            Assert.Equal("SN-1234", company["Key"]);
            Assert.Equal("DEMO", company["CompanyAlias"]);
            Assert.Equal(topLevelDir, company["TopLevelDir"]);
            // Keys come out in lower case, and DBPassword is appended as "password=secret".
            Assert.Equal("data source=127.0.0.1;initial catalog=DemoGolf;user id=sa;password=secret", company["ConnectionString"]);
            Assert.Equal(new[] { "False", "False", "False" }, new[] { company["CustomerConnectRunCondition"], company["SmartAlertsRunCondition"], company["NROIntegrationRunCondition"] });
            // The site key list is read under another app's name, "MelbeviaIntegrationAgent"; the
            // host keys every variable as "app/key", so both names share one map.
            Assert.Contains("<string>SN-1234</string>", host.GetApplicationVariable("MelbeviaIntegrationAgent", "SiteKeyList"));
            var written = XElement.Load(companiesXml).Descendants("Company").Single();
            Assert.Equal(new[] { "False", "False", "False" }, new[] { "CustomerConnect", "SmartAlerts", "NROIntegration" }.Select(f => (string)written.Attribute(f)));

            WriteCompaniesIni(topLevelDir, "OtherGolf");
            // Tries at most 100 times, waiting 100 ms before each Execute, about 10 s in all; it
            // stops as soon as the published connection string names OtherGolf.
            for (int i = 0; i < 100 && !ExecutionInstanceInfo(host)[0]["ConnectionString"].Contains("OtherGolf"); i++)
            {
                Thread.Sleep(100);
                module.Execute(null);
            }
            // Repeats the condition outside the loop so that a timeout fails with a message.
            Assert.Contains("initial catalog=OtherGolf", ExecutionInstanceInfo(host)[0]["ConnectionString"]);
        }
        finally
        {
            // The module is stopped before its folders are removed, and both steps run even when
            // an assertion fails.
            module.Stop();
            Directory.Delete(root, true);
        }
    }

    // a reload of Companies.ini keeps a company whose alias only changed its case
    [Fact]
    public void CompaniesIniReloadKeepsAnAliasWhoseCaseChanged()
    {
        string dir = Path.Combine(Path.GetTempPath(), "CounterPointCore.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string ini = Path.Combine(dir, "Companies.ini");
        WriteCompaniesIni(dir, "DemoGolf");
        // The manager is given the ini's folder to watch; ProcessFile is then called directly
        // rather than waiting for a change.
        var mgr = new CompanyIniFileMgr(new ServiceModuleHost(dir, XElement.Parse("<Instance/>"))) { PathToMonitor = dir };
        try
        {
            Assert.True(mgr.ProcessFile(ini, new FileHelper()));
            // The second version uses the alias "demo" in lower case and has no DBPassword line.
            File.WriteAllText(ini, "[Companies]\r\ndemo=Demo Company\r\n\r\n[demo]\r\nConnectionString=Data Source=127.0.0.1;Initial Catalog=OtherGolf;User ID=sa\r\n");
            Assert.True(mgr.ProcessFile(ini, new FileHelper()));
            // The upper-case lookup must still find the company after the lower-case reload.
            Assert.NotNull(mgr["DEMO"]);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
