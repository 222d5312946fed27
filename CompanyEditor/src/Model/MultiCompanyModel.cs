/*
 * Loads a list of top-level directories from the companies XML file and keeps one of them
 * selected, moving the selection and marking the model dirty whenever the list changes. Initialize
 * loads the file before it subscribes to list changes, and it then selects the first entry. After
 * a save, the directories whose site type is above the single-company value are written into a
 * TopLevelDirectories element. That element is sent as one string to the RegisterCompanies SOAP
 * operation. Failures in loading, deleting and registering are logged and shown in a message box,
 * not rethrown.
 */
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using CompanyEditor.CustomerConnectServiceReference;
using CompanyEditor.Properties;

namespace CompanyEditor.Model
{
    public class MultiCompanyModel : BaseCompanyModel
    {
        public MultiCompanyModel(StreamWriter logger) : base(logger) { }

        public override void Initialize()
        {
            LoadFile();

            // Subscribing only after LoadFile means entries added by the load neither move the
            // selection nor set IsDirty.
            TopLevelDirectories.CollectionChanged += OnTopLevelDirectoriesCollectionChanged;

            // With an empty list the selection is null, which makes OnCanDelete return false.
            SelectedTopLevelDir = TopLevelDirectories.Count > 0 ? TopLevelDirectories[0] : null;
        }

        private void OnTopLevelDirectoriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // this code will select the new item in the list when items are added
            // the purpose of this code is to change the View when a new item is
            // added to the ListView...
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                // Only the first added item is selected; if it is not a TopLevelDirectory, the as
                // cast yields null and the selection is cleared.
                var newItem = e.NewItems[0] as TopLevelDirectory;
                SelectedTopLevelDir = newItem;
            }

            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                // A removal selects the entry just before the removed position. For example,
                // removing index 3 selects index 2, while removing index 0 gives -1 and clears the
                // selection.
                var newItemIdx = e.OldStartingIndex - 1;

                SelectedTopLevelDir = (newItemIdx >= 0) ? TopLevelDirectories[newItemIdx] : null;
            }

            // Every change to the list counts as an edit, including a removal made by delete.
            IsDirty = true;
        }

        public override bool OnCanDelete()
        {
            return SelectedTopLevelDir != null;
        }

        public override void OnDeleteCommand()
        {
            try
            {
                LogMessage(string.Format("User selected [{0}] as Top Level Dir to delete.", SelectedTopLevelDir.TldPath));
                // The removal raises the collection handler first, which picks the previous entry;
                // the lines below then override that choice with the first entry, or with null
                // when the list is empty.
                RemoveTopLevelDir(SelectedTopLevelDir);

                if (TopLevelDirectories.Count > 0)
                {
                    SelectedTopLevelDir = TopLevelDirectories[0];
                }
                else
                {
                    SelectedTopLevelDir = null;
                }
            }
            catch (System.Exception ex)
            {
                LogException("Delete:", ex);
                MessageBox.Show("There was an error deleting the Top Level Directory.  Please check the log for details.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        protected override void OnAfterSaveFile()
        {
            // The element is built from the current list after the save, so only the qualifying
            // directories are included.
            var companiesElem = CreateCompaniesXmlForRegistration();

            if (companiesElem.HasElements)
            {
                // need to do web service call to register all companies
                RegisterCompanies(companiesElem);
            }
            else
            {
                LogMessage("No top level directories are in multi-company mode - no need to register companies with host...");
            }
        }

        public override void LoadFile()
        {
            try
            {
                InternalLoadFile(CompaniesXmlFileNameAndPath);
            }
            catch(System.Exception ex)
            {
                LogException("LoadFile:", ex);
                MessageBox.Show(string.Format("There was an error loading the {0} file.  Please check the log for details.",
                                              "Companies.xml"), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                              MessageBoxResult.OK);
            }
        }

        protected override XElement CreateCompaniesXml()
        {
            XElement topLevelDirectoriesElement = null;

            topLevelDirectoriesElement = new XElement("TopLevelDirectories");

            // Every directory is written here with false as the last argument, whereas the
            // registration XML passes true.
            TopLevelDirectories.ToList().ForEach(x =>
            {
                this.AddTopLevelDirectoryElement(topLevelDirectoriesElement, x, false);
            });

            return topLevelDirectoriesElement;
        }

        private XElement CreateCompaniesXmlForRegistration()
        {
            XElement topLevelDirectoriesElement = null;

            topLevelDirectoriesElement = new XElement("TopLevelDirectories");

            // A directory whose SiteType equals the SINGLECO value, or is lower, is left out of
            // registration, so registration is skipped when no directory is above that value.
            TopLevelDirectories.Where(x => x.SiteType > (int)Common.SITE_TYPE.SINGLECO).ToList().ForEach(x =>
            {
                this.AddTopLevelDirectoryElement(topLevelDirectoriesElement, x, true);
            });

            return topLevelDirectoriesElement;
        }

        private RegisterMerchantServiceSoapClient CreateWebServiceClient()
        {
            try
            {
                // The config file is looked for next to the entry assembly, as its full path plus
                // ".config". When it exists, the endpoint named RegisterMerchantServiceSoap is
                // read from it; otherwise a basic HTTP binding to a fixed address is used.
                var configFilename = Assembly.GetEntryAssembly().Location + ".config";

                if (File.Exists(configFilename))
                {
                    // use settings from .config file for web service client
                    LogMessage("Using web service configuration from app.config file...");
                    return new RegisterMerchantServiceSoapClient("RegisterMerchantServiceSoap");
                }
                else
                {
                    LogMessage("Using default web service configuration...");
                    var binding = new BasicHttpBinding();
                    var endpointAddress = new EndpointAddress("http://www.dorlelia.com/CustomerConnect/Services/RegisterMerchant.asmx");
                    return new RegisterMerchantServiceSoapClient(binding, endpointAddress);
                }
            }
            catch (System.Exception ex)
            {
                // A failure is logged and null is returned to the caller.
                LogException("CreateWebServiceClient:", ex);
                return null;
            }
        }

        private void RegisterCompanies(XElement companiesElem)
        {
            try
            {
                // The using block disposes the client after the call, which closes its channel.
                using (var webSvcClient = CreateWebServiceClient())
                {
                    // Counts the direct child nodes of the element, which is one per qualifying
                    // directory.
                    LogMessage(string.Format("Registering {0} companies at the host...", companiesElem.Nodes().Count()));
                    // The whole element is serialized with ToString. The integer the host returns
                    // is only logged and does not change what the method does.
                    int hostReturnVal = webSvcClient.RegisterCompanies(companiesElem.ToString());
                    LogMessage(string.Format("RegisterCompanies web service returned [{0}]", hostReturnVal));
                }
            }
            catch (System.Exception ex)
            {
                LogException("RegisterCompanies:", ex);
                MessageBox.Show("There was an error registering the companies with the host.  Please check the log for details.",
                    "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }
    }
}
