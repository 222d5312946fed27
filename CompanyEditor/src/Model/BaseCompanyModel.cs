/*
 * Manages a list of install directories and their companies, and stores the chosen ones in
 * Companies.xml beside the running assembly. Directories come in two ways: from that XML through
 * InternalLoadFile and LoadTopLevelDir, or from a folder dialog in OnAddCommand. Both paths end in
 * AddTopLevelDir, which merges companies from Companies.ini and a serial number from
 * Registration.ini, then subscribes to change events. Those events drive IsDirty, and for
 * single-company sites they keep only one company active. Saving runs OnBeforeSaveFile, SaveFile
 * and OnAfterSaveFile in that order, and derived classes build the XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Linq;

using CompanyEditor.Properties;
using CompanyEditor.Utility;

using MessageBox = System.Windows.MessageBox;


namespace CompanyEditor.Model
{
    /// <summary>
    /// Abstract base for the editor's view-models; Initialize, LoadFile, OnDeleteCommand and
    /// CreateCompaniesXml throw NotImplementedException here, so a usable derived class must
    /// override each one it calls.
    /// </summary>
    public abstract class BaseCompanyModel : INotifyPropertyChanged
    {
        #region Instance Fields
        /// <summary>
        /// Backing field for the current selection.
        /// </summary>
        TopLevelDirectory _selectedTopLevelDir;
        /// <summary>
        /// Command fields stay null until their property is first read, then hold one RelayCommand
        /// for the life of the model.
        /// </summary>
        RelayCommand _addCommand;
        RelayCommand _deleteCommand;
        RelayCommand _saveCommand;
        /// <summary>
        /// Supplied by the caller and may be null, in which case LogMessage writes nothing; it is
        /// never closed here.
        /// </summary>
        protected StreamWriter _logger;
        #endregion


        #region Properties

        /// <summary>
        /// Entries should come and go through AddTopLevelDir and RemoveTopLevelDir so that
        /// change-event subscriptions stay paired with membership.
        /// </summary>
        public ObservableCollection<TopLevelDirectory> TopLevelDirectories { get; protected set; }

        /// <summary>
        /// Raises PropertyChanged only when the new value differs from the current one, so setting
        /// the same directory again does not notify bound views.
        /// </summary>
        public TopLevelDirectory SelectedTopLevelDir
        {
            get
            {
                return _selectedTopLevelDir;
            }
            set
            {
                if (value != _selectedTopLevelDir)
                {
                    _selectedTopLevelDir = value;
                    OnNotifyPropertyChanged("SelectedTopLevelDir");
                }
            }
        }

        /// <summary>
        /// Set by the change handlers and by the single-active correction in AddTopLevelDir,
        /// cleared only after SaveFile writes the file; it raises no change notification.
        /// </summary>
        public bool IsDirty { get; protected set; }

        /// <summary>
        /// Prefers the ProgramFiles(x86) environment variable, which is present on 64-bit Windows,
        /// and falls back to ProgramFiles when that variable is missing or empty.
        /// </summary>
        protected string ProgramFilesDir
        {
            get
            {
                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("ProgramFiles(x86)")))
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles");
                }
            }
        }

        /// <summary>
        /// Recomputed on each read from the executing assembly's location, so the XML always sits
        /// in the program's own folder.
        /// </summary>
        protected string CompaniesXmlFileNameAndPath
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Companies.xml");
            }

        }

        #endregion


        #region Constructor

        public BaseCompanyModel(StreamWriter logger)
        {
            // Save the logger
            _logger = logger;
            this.TopLevelDirectories = new ObservableCollection<TopLevelDirectory>();
        }

        #endregion


        #region Public Functions

        public virtual void Initialize()
        {
            throw new NotImplementedException("Must implement Initialize() function!");
        }

        #region "Add Command"
        /// <summary>
        /// Gets a command to add a new top level directory
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    // The can-execute delegate reads CanAdd, which defers to the overridable
                    // OnCanAdd, so derived classes can disable adding without replacing the
                    // command.
                    _addCommand = new RelayCommand( param => this.OnAddCommand(),
                                                    param => this.CanAdd );
                }

                return _addCommand;
            }
        }

        public bool CanAdd
        {
            get
            {
                return OnCanAdd();
            }
        }

        /// <summary>
        /// Default allows adding at any time.
        /// </summary>
        public virtual bool OnCanAdd()
        {
            return true;
        }

        /// <summary>
        /// Shows a folder dialog and rejects the choice if it is already listed or lacks either INI
        /// file. An accepted folder becomes a single-company directory and is filled by
        /// AddTopLevelDir. Any exception, including one from reading the INI files, is logged and
        /// shown in a message box rather than propagated.
        /// </summary>
        public virtual void OnAddCommand()
        {
            try
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                folderBrowserDialog.ShowNewFolderButton = true;
                folderBrowserDialog.Description = "Select a Top Level Directory";

                // Cancelling the dialog leaves the list unchanged and shows nothing.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string tldPath = folderBrowserDialog.SelectedPath;
                    LogMessage(String.Format("User selected [{0}] as Top Level Directory to add.", tldPath));

                    //Check to make sure top level directory does not already exist
                    if (TopLevelDirectories.FirstOrDefault(x => x.TldPath.Equals(tldPath)) == null)
                    {
                        // Read the Companies.ini file
                        bool bExists = File.Exists(Path.Combine(tldPath, "Companies.ini"));
                        bool bExists2 = File.Exists(Path.Combine(tldPath, "Registration.ini"));

                        // Both files must exist; the comparison with false is the same as testing
                        // bExists2 itself.
                        if (bExists && bExists2 != false)
                        {
                            // Default it to single
                            TopLevelDirectory newTopLevelDir = new TopLevelDirectory(tldPath);
                            // Must be set before AddTopLevelDir, whose single-active correction
                            // branches on SiteType.
                            newTopLevelDir.SiteType = (int)Common.SITE_TYPE.SINGLECO;    // Done to not leave uninitialized members

                            AddTopLevelDir(newTopLevelDir);
                        }
                        else
                        {
                            // Each missing file adds its own line, so a folder with only
                            // Companies.ini produces one bullet naming Registration.ini.
                            StringBuilder errorMessage = new StringBuilder();
                            errorMessage.AppendLine("Unable to add the Top Level Directory:");
                            errorMessage.AppendLine(String.Format("   {0}", tldPath));
                            errorMessage.AppendLine("due to the following reasons:");


                            if (!bExists)
                            {
                                LogMessage(String.Format("Top Level Directory [{0}] is missing {1} file!", tldPath, "Companies.ini"));
                                errorMessage.AppendLine(String.Format("   - Missing {0} file", "Companies.ini"));
                            }

                            if (!bExists2)
                            {
                                LogMessage(String.Format("Top Level Directory [{0}] is missing {1} file!", tldPath, "Registration.ini"));
                                errorMessage.AppendLine(String.Format("   - Missing {0} file", "Registration.ini"));
                            }


                            LogMessage(String.Format("Unable to add the Top Level Directory [{0}] - see previous errors!", tldPath));

                            MessageBox.Show(errorMessage.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        }
                    }
                    else
                    {
                        LogMessage(String.Format("Unable to add the Top Level Directory [{0}] - directory already exists!", tldPath));

                        string message = String.Format("The {0} Top Level Directory has already been added.", tldPath);
                        MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    }
                }
                folderBrowserDialog.Dispose();
            }
            catch (Exception ex)
            {
                // The "Add:" prefix marks this entry in the log; LogException appends every inner
                // exception message.
                LogException("Add:", ex);


                MessageBox.Show("There was an error adding the Top Level Directory.  Please check the log for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }
        #endregion

        #region "Delete Command"

        /// <summary>
        /// Built once on first access; what deletion does is left to OnDeleteCommand.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand(param => this.OnDeleteCommand(),
                                                    param => this.CanDelete);
                }

                return _deleteCommand;
            }
        }

        public bool CanDelete
        {
            get
            {
                return OnCanDelete();
            }
        }

        /// <summary>
        /// Default allows deleting at any time.
        /// </summary>
        public virtual bool OnCanDelete()
        {
            return true;
        }

        /// <summary>
        /// Throws unless a derived class overrides it.
        /// </summary>
        public virtual void OnDeleteCommand()
        {
            throw new NotImplementedException("Must implement OnDeleteCommand() function!");
        }
        #endregion

        #region "Save Command"

        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(param => this.OnSaveCommand(),
                                                    param => this.CanSave);
                }

                return _saveCommand;
            }
        }

        public bool CanSave
        {
            get
            {
                return OnCanSave();
            }
        }

        public virtual bool OnCanSave()
        {
            return true;
        }

        /// <summary>
        /// The wait cursor is scoped by using, so it is disposed even if a step throws. The success
        /// box appears only when all three steps return normally. An exception from any step is
        /// logged and reported instead, and IsDirty stays set unless SaveFile itself completed.
        /// </summary>
        public virtual void OnSaveCommand()
        {
            try
            {
                using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
                {
                    // Hook that runs before the XML is built; it is empty by default.
                    OnBeforeSaveFile();

                    SaveFile();
                    
                    OnAfterSaveFile();
                }

                MessageBox.Show(String.Format("Saved the {0} file.", "Companies.xml"), 
                    "File Saved", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                LogException("Save:", ex);

                MessageBox.Show(String.Format("There was an error saving the {0} file.  Please check the log for details.", "Companies.xml"), 
                    "Error", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
            }
        }
        #endregion

        #endregion


        #region Protected Function

        /// <summary>
        /// Adds the companies listed in Companies.ini to any already on the directory. For a
        /// single-company site, if several are active, all are cleared and the first in Companies
        /// order is reactivated. For example, with A, B and C active, only A stays active and
        /// IsDirty becomes true. Events are wired only after these corrections, so they do not
        /// reach OnCompanyPropertyChanged. Companies added to the directory later are not
        /// subscribed.
        /// </summary>
        protected void AddTopLevelDir(TopLevelDirectory topLevelDir)
        {
            // Sanity Checks
            if (topLevelDir == null)
            {
                throw new ArgumentNullException("topLevelDir", "The topLevelDir parameter cannot be null!");
            }

            List<Company> companies = CompanyEditor.Utility.CompaniesIniFileLoader.ReadCompanies(topLevelDir.TldPath);
            // Add the companies to the top level dir
            companies.ForEach(x => topLevelDir.AddCompany(x));
            // Check if the top level dir contains more than 1 active company - should not
            if (topLevelDir.SiteType == (int)Common.SITE_TYPE.SINGLECO)
            {
                // Taken as a list before any IsActive is changed, so the loop below does not alter
                // the set it works through.
                List<Company> activeCompanies = topLevelDir.Companies.Where(x => x.IsActive).ToList();
                if (activeCompanies.Count > 1)
                {
                    activeCompanies.ForEach(x => x.IsActive = false);
                    // Where keeps source order, so First is the earliest active company in the
                    // directory's list.
                    activeCompanies.First().IsActive = true;

                    this.IsDirty = true;

                    LogMessage(String.Format("Top level directory [{0}] contains multiple active companies for single site - defaulting to first company [{1}]",
                        topLevelDir.TldPath, activeCompanies.First().Alias));
                }
            }
            //Check if we need to add the Registration.ini file's serial number to the top level directory
            if (String.IsNullOrEmpty(topLevelDir.SerialNumber))
            {
                // Read only when no serial number is set yet, so an existing value is kept.
                topLevelDir.SerialNumber = CompanyEditor.Utility.RegistrationIniFileLoader.ReadSerialNumber(topLevelDir.TldPath);
                LogMessage(String.Format("Set serial number for [{0}] top level directory to [{1}]", topLevelDir.TldPath, topLevelDir.SerialNumber));
            }

            // wire up to the property changed events
            topLevelDir.PropertyChanged += new PropertyChangedEventHandler(OnTopLevelDirPropertyChanged);
            topLevelDir.Companies.ToList().ForEach(x => x.PropertyChanged += new PropertyChangedEventHandler(OnCompanyPropertyChanged));

            // Adds the new top level dir to the list
            this.TopLevelDirectories.Add(topLevelDir);

            LogMessage(String.Format("Added [{0}] top level directory", topLevelDir.TldPath));
        }

        /// <summary>
        /// Removing a newly created delegate works because delegate equality compares target and
        /// method, so it matches the one added in AddTopLevelDir. IsDirty is not changed here.
        /// </summary>
        protected void RemoveTopLevelDir(TopLevelDirectory topLevelDir)
        {
            //Sanity Checks
            if (topLevelDir == null)
            {
                throw new ArgumentNullException("topLevelDir", "The topLevelDir parameter cannot be null!");
            }

            topLevelDir.PropertyChanged -= new PropertyChangedEventHandler(OnTopLevelDirPropertyChanged);
            topLevelDir.Companies.ToList().ForEach(x => x.PropertyChanged -= new PropertyChangedEventHandler(OnCompanyPropertyChanged));

            // Remove the topLevelDir
            this.TopLevelDirectories.Remove(topLevelDir);
            LogMessage(String.Format("Removed [{0}] top level directory", topLevelDir.TldPath));
        }

        /// <summary>
        /// Any change except IsSelected marks the model dirty; selection alone is not saved data.
        /// The name comparison ignores case.
        /// </summary>
        protected virtual void OnTopLevelDirPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!e.PropertyName.Equals("IsSelected", StringComparison.OrdinalIgnoreCase))
            {
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Every company change marks the model dirty. When a company in a single-company site
        /// becomes active, the others with a different name, compared case-insensitively, are set
        /// inactive. Each such change re-enters this handler with IsActive false, which only marks
        /// dirty, so there is no further cascade. The site type and company list used are those of
        /// the top level directory that holds the changed company.
        /// </summary>
        protected virtual void OnCompanyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.IsDirty = true;
            Company changedCompany = (Company)sender;
            TopLevelDirectory companyTopLevelDir = this.TopLevelDirectories.First(x => x.Companies.Contains(changedCompany));

            // Check to see if this is a single site, then uncheck all active companies other than the changed one 
            if (e.PropertyName.ToUpper().CompareTo("IsActive".ToUpper()) == 0 && companyTopLevelDir.SiteType == (int)Common.SITE_TYPE.SINGLECO)
            {
                if (changedCompany.IsActive)
                {
                    // If we made it active then uncheck others
                    companyTopLevelDir.Companies
                        .Where(x => x.Name.ToUpper().CompareTo(changedCompany.Name.ToUpper()) != 0)
                        .ToList()
                        .ForEach(x => x.IsActive = false);
                }
            }
        }
        #endregion


        #region INotifyPropertyChanged member
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///  Called for NotifyPropertyChanged events
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnNotifyPropertyChanged(string propertyName)
        {
            // Check to see if there is anything to notify
            if (this.PropertyChanged != null)
            {
                // create the param var and then do the delegate
                // call it to notify anyone who is listening
                PropertyChangedEventArgs propertyChangedParam = new PropertyChangedEventArgs(propertyName);
                this.PropertyChanged(this, propertyChangedParam);
            }
        }
        #endregion


        #region File I/O Functions

        /// <summary>
        /// Throws unless a derived class overrides it.
        /// </summary>
        public virtual void LoadFile()
        {
            throw new NotImplementedException("Must implement LoadFile() function!");
        }

        /// <summary>
        /// Expects a TopLevelDirectories root holding TopLevelDir elements. A missing file is only
        /// logged. Malformed XML makes XDocument.Load throw to the caller, and a document without
        /// that root element fails on the null returned by Element.
        /// </summary>
        protected virtual void InternalLoadFile(string fileName)
        {
            // Sanity Checks
            if (File.Exists(fileName))
            {
                LogMessage(String.Format("Loading [{0}] file", fileName));

                var topLevelDirElements = XDocument.Load(fileName).Element("TopLevelDirectories").Elements("TopLevelDir");

                topLevelDirElements.ToList().ForEach(x => LoadTopLevelDir(x));

            }
            else
            {
                LogMessage(String.Format("Unable to load [{0}] - file does not exist!", fileName));
            }
        }

        /// <summary>
        /// Path defaults to empty, which skips the entry with a log line. Type defaults to
        /// single-company, and a non-integer Type throws during the cast. Company flags are read
        /// through LINQ to XML's bool conversion, which accepts the "True" and "False" written by
        /// AddCompanyElement. The finished directory then goes through AddTopLevelDir, which also
        /// merges the INI companies.
        /// </summary>
        protected void LoadTopLevelDir(XElement topLevelDirElem)
        {
            // The Companies.ini file will have the list of valid companies
            TopLevelDirectory newTopLevelDir = TopLevelDirectory.CreateTopLevelDirectory(
                topLevelDirElem.Attribute("Path") != null ? (string)topLevelDirElem.Attribute("Path") : String.Empty,
                String.Empty,
                topLevelDirElem.Attribute("Type") != null ? (int)topLevelDirElem.Attribute("Type") : (int)Common.SITE_TYPE.SINGLECO);

            if (!String.IsNullOrEmpty(newTopLevelDir.TldPath))
            {
                if (!this.TopLevelDirectories.Contains(newTopLevelDir))
                {
                    // Gets the companies that were saved to the Companies.xml file
                    if (topLevelDirElem.Elements("Companies").Count() > 0)
                    {
                        var companies = topLevelDirElem.Element("Companies").Elements("Company")
                            .Select(companyElem => Company.CreateCompany(
                                    companyElem.Attribute("Alias") != null ? (string)companyElem.Attribute("Alias") : String.Empty,
                                    true,
                                    companyElem.Attribute("Name") != null ? (string)companyElem.Attribute("Name") : String.Empty,
                                    companyElem.Attribute("CustomerConnect") != null ? (bool)companyElem.Attribute("CustomerConnect") : false,
                                    companyElem.Attribute("SmartAlerts") != null ? (bool)companyElem.Attribute("SmartAlerts") : false,
                                    companyElem.Attribute("NROIntegration") != null ? (bool)companyElem.Attribute("NROIntegration") : false)).ToList();

                        companies.ForEach(x => newTopLevelDir.Companies.Add(x));
                    }
                    else
                    {
                        LogMessage(String.Format("Top Level Dir [{0}] has no companies specified in Companies.xml file!", newTopLevelDir.TldPath));
                    }

                    // Adds the top level dir to the list of top level dirs
                    AddTopLevelDir(newTopLevelDir);
                }
                else
                {
                    LogMessage(String.Format("Skipping [{0}] - top level directory already exists", newTopLevelDir.TldPath));
                }
            }
            else
            {
                LogMessage("Unable to load top level directory - no path specified!");
            }
        }

        /// <summary>
        /// Hook that runs before the XML is built; it is empty by default.
        /// </summary>
        protected virtual void OnBeforeSaveFile()
        {
        }

        /// <summary>
        /// A null result from CreateCompaniesXml is only logged and leaves IsDirty set. A failure
        /// from Save propagates to OnSaveCommand before IsDirty is cleared.
        /// </summary>
        protected void SaveFile()
        {
            XElement companiesXml = CreateCompaniesXml();
            if (companiesXml != null)
            {
                companiesXml.Save(this.CompaniesXmlFileNameAndPath);
                this.IsDirty = false;

                LogMessage(String.Format("Successfully saved [{0}] file.", this.CompaniesXmlFileNameAndPath));
            }
            else
            {
                LogMessage(String.Format("Cannot save [{0}] file - no XML generated!", this.CompaniesXmlFileNameAndPath));
            }
        }

        /// <summary>
        /// Hook that runs after a save; it is empty by default.
        /// </summary>
        protected virtual void OnAfterSaveFile()
        {
        }

        /// <summary>
        /// Derived classes build the root element; returning null makes SaveFile skip writing.
        /// </summary>
        protected virtual XElement CreateCompaniesXml()
        {
            throw new NotImplementedException("Must implement CreateCompaniesXml() function!");
        }

        /// <summary>
        /// Writes Path, an optional SerialNumber and Type as the integer text that LoadTopLevelDir
        /// casts back. AddAttribute drops empty values, so an empty serial number leaves out the
        /// attribute entirely.
        /// </summary>
        protected void AddTopLevelDirectoryElement(XElement rootElement, TopLevelDirectory topLevelDir, bool bAddSerialNumber)
        {
            // Setup Companies.xml file
            XElement topLevelDirElem = new XElement("TopLevelDir");
            AddAttribute(topLevelDirElem, "Path", topLevelDir.TldPath);
            if (bAddSerialNumber)
            {
                AddAttribute(topLevelDirElem, "SerialNumber", topLevelDir.SerialNumber);
            }
            AddAttribute(topLevelDirElem, "Type", topLevelDir.SiteType.ToString());

            AddCompaniesElement(topLevelDirElem, topLevelDir);

            rootElement.Add(topLevelDirElem);
        }

        /// <summary>
        /// A directory with no companies gets no Companies element. One whose companies are all
        /// inactive still gets an empty one, because the filtering happens in AddCompanyElement.
        /// </summary>
        protected void AddCompaniesElement(XElement rootElem, TopLevelDirectory topLevelDir)
        {
            //Save the selected companies to the Companies.xml file
            if (topLevelDir.Companies.Count > 0)
            {
                XElement companiesElem = new XElement("Companies");
                //Export selected companies
                topLevelDir.Companies.ToList().ForEach(x => AddCompanyElement(companiesElem, x));

                rootElem.Add(companiesElem);
            }
        }

        /// <summary>
        /// Only active companies are written. Flags use bool.ToString, so they appear as "True" or
        /// "False".
        /// </summary>
        protected void AddCompanyElement(XElement rootElem, Company company)
        {
            //Save the company to the Companies.xml file
            if (company.IsActive)
            {
                XElement companyElem = new XElement("Company");
                AddAttribute(companyElem, "Alias", company.Alias);
                AddAttribute(companyElem, "Name", company.Name);
                AddAttribute(companyElem, "CustomerConnect", company.UseCustomerConnect.ToString());
                AddAttribute(companyElem, "SmartAlerts", company.UseSmartAlerts.ToString());
                AddAttribute(companyElem, "NROIntegration", company.UseNROIntegration.ToString());
                rootElem.Add(companyElem);
            }
        }

        /// <summary>
        /// A null or empty name or value is skipped without error, so optional data simply leaves
        /// no attribute.
        /// </summary>
        protected void AddAttribute(XElement elem, string attrName, string attrValue)
        {
            //Sanity Checks
            if (elem == null)
            {
                throw new ArgumentNullException("elem", "The elem parameter cannot be null!");
            }


            if (!String.IsNullOrEmpty(attrName) && !String.IsNullOrEmpty(attrValue))
            {
                elem.Add(new XAttribute(attrName, attrValue));
            }
        }
        #endregion


        #region Logging
        /// <summary>
        /// Each line is stamped with local date and time and flushed at once, so the log is
        /// complete up to the last call. Any write error is swallowed so that logging never throws
        /// into the caller.
        /// </summary>
        protected void LogMessage(string message)
        {
            try
            {
                if (_logger != null)
                {
                    _logger.WriteLine("{0} {1} - {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), message);
                    _logger.Flush();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chains every inner message onto the outer one. For example, "Save:" with outer message X
        /// and inner message Y logs "Save: Exception: X InnerException: Y". Stack traces are not
        /// included.
        /// </summary>
        protected void LogException(string message, Exception exception)
        {
            try
            {
                StringBuilder logMessage = new StringBuilder(message);
                logMessage.Append(" Exception: ");
                logMessage.Append(exception.Message);
                Exception innerException = exception.InnerException;
                while (innerException != null)
                {
                    logMessage.Append(" InnerException: ");
                    logMessage.Append(innerException.Message);
                    innerException = innerException.InnerException;
                }
                LogMessage(logMessage.ToString());
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
