using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CompanyEditor.Model;
using Xunit;

// Both models keep Companies.xml beside CompanyEditor.exe, so these tests share one class (run one at a time).
// Mono has no WPF: OnSaveCommand (wait cursor, message box) and MultiCompanyModel's LoadFile, OnAddCommand and
// OnDeleteCommand (message boxes, folder dialog) cannot be compiled here, so the tests run the steps those
// commands take, through the models' own protected members (LoadFile without its error message box).
public class CompanyEditorTests
{
    static string CompaniesXml = Path.Combine(Path.GetDirectoryName(typeof(BaseCompanyModel).Assembly.Location), "Companies.xml");

    class SingleModel : SingleCompanyModel
    {
        public SingleModel(StreamWriter logger) : base(logger) { }
        public void Save() { OnBeforeSaveFile(); SaveFile(); OnAfterSaveFile(); }
    }

    class MultiModel : MultiCompanyModel
    {
        public MultiModel(StreamWriter logger) : base(logger) { }
        public override void LoadFile() { InternalLoadFile(CompaniesXmlFileNameAndPath); }
        public void Add(string path) { AddTopLevelDir(new TopLevelDirectory(path) { SiteType = (int)CompanyEditor.Common.SITE_TYPE.SINGLECO }); }
        public void Delete() { RemoveTopLevelDir(SelectedTopLevelDir); }
        public void Save() { OnBeforeSaveFile(); SaveFile(); OnAfterSaveFile(); }
    }

    static string TopLevelDir(string parent, string name, bool withRegistration = true)
    {
        string dir = Path.Combine(parent, name);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "Companies.ini"), "[Companies]\r\nDEMO=Demo Company\r\nMAIN = Main Store \r\n\r\n[DEMO]\r\nConnectionString=x\r\n");
        if (withRegistration)
        {
            File.WriteAllText(Path.Combine(dir, "Registration.ini"), "[Registration]\r\nSerialNumber=SN-" + name + "\r\n");
        }
        return dir;
    }

    static StreamWriter Log()
    {
        return new StreamWriter(Path.Combine(Path.GetTempPath(), "CompanyEditor.Tests.log"), true);
    }

    // /install - the editor finds the top level directories, preselects the default company and saves it.
    [Fact]
    public void SingleCompanyModelFindsTopLevelDirsAndSavesTheChosenCompany()
    {
        string programFiles = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string instance = Path.Combine(programFiles, "SytaFen", "CounterPoint", "Instance1");
        string tld = TopLevelDir(instance, "TopLevel");
        TopLevelDir(instance, "NoRegistration", false);
        string hostedApps = Path.Combine(programFiles, "Melbevia Systems", "CounterPoint", "HostedApps");
        Directory.CreateDirectory(hostedApps);
        File.WriteAllText(Path.Combine(hostedApps, "HostedServiceAppSettings.config"),
            "<appSettings><add key='topLevelDir' value='" + tld + "'/><add key='companyAlias' value='MAIN'/></appSettings>");
        Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
        Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
        File.Delete(CompaniesXml);

        using (StreamWriter logger = Log())
        {
            SingleModel model = new SingleModel(logger);
            model.Initialize();
            Assert.Equal(new[] { "SN-TopLevel" }, model.TopLevelDirectories.Where(x => x.TldPath.StartsWith(programFiles)).Select(x => x.SerialNumber));
            Assert.Equal(new[] { "DEMO", "MAIN" }, model.Companies.Select(x => x.Alias));
            model.Save();
        }

        XElement dir = XElement.Load(CompaniesXml).Element("TopLevelDir");
        Assert.Equal(tld, (string)dir.Attribute("Path"));
        XElement company = dir.Element("Companies").Elements("Company").Single();
        Assert.Equal("MAIN", (string)company.Attribute("Alias"));
        Assert.Equal("Main Store", (string)company.Attribute("Name"));
        // no licence server answers, so every feature is off
        Assert.Equal(new[] { "False", "False", "False" }, new[] { "CustomerConnect", "SmartAlerts", "NROIntegration" }.Select(x => (string)company.Attribute(x)));
    }

    // The multi-company model loads Companies.xml (merged with the INI files), adds, deletes and saves.
    [Fact]
    public void MultiCompanyModelLoadsAddsDeletesAndSaves()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string first = TopLevelDir(root, "First");
        string second = TopLevelDir(root, "Second");
        new XElement("TopLevelDirectories", new XElement("TopLevelDir", new XAttribute("Path", first), new XAttribute("Type", 0),
            new XElement("Companies", new XElement("Company", new XAttribute("Alias", "DEMO"), new XAttribute("CustomerConnect", "True"))))).Save(CompaniesXml);

        using (StreamWriter logger = Log())
        {
            MultiModel model = new MultiModel(logger);
            Assert.False(model.DeleteCommand.CanExecute(null));
            model.Initialize();
            TopLevelDirectory loaded = model.SelectedTopLevelDir;
            Assert.Same(model.TopLevelDirectories.Single(), loaded);
            Assert.Equal("SN-First", loaded.SerialNumber);
            Assert.Equal(new[] { "DEMO:True:True", "MAIN:False:False" }, loaded.Companies.Select(x => x.Alias + ":" + x.IsActive + ":" + x.UseCustomerConnect));

            model.Add(second);
            model.SelectedTopLevelDir.Companies[1].IsActive = true;
            // a company of a directory that is not the selected one: its own single-company site keeps one active
            loaded.Companies[1].IsActive = true;
            Assert.Equal(new[] { false, true }, loaded.Companies.Select(x => x.IsActive));
            model.SelectedTopLevelDir = loaded;
            model.Delete();
            Assert.True(model.IsDirty);
            model.Save();
        }

        XElement dir = XElement.Load(CompaniesXml).Elements("TopLevelDir").Single();
        Assert.Equal(second, (string)dir.Attribute("Path"));
        Assert.Equal("MAIN", (string)dir.Element("Companies").Elements("Company").Single().Attribute("Alias"));
    }
}
