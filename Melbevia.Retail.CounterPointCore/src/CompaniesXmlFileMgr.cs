using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Melbevia.Retail.CounterPointCore.Platform;
using Melbevia.Retail.CounterPointCore.Platform.Utility;
using Melbevia.Retail.IntegrationAgent;

namespace Melbevia.Retail.CounterPointCore
{
    /// <summary>
    /// This class is used to manage reading and saving the Companies.xml file.
    /// </summary>
    internal class CompaniesXmlFileMgr : FileManager
    {
        // This list stores the top level file names mapped to the file monitor
        public List<TopLevelDirectoryManager> TopLevelManagers;

        private static readonly object writeLocker = new object();

        /// <summary>
        /// Initializes a new instance of the CompaniesXmlFileMgr class.
        /// </summary>
        /// <param name="serviceModuleContext">Service host application context.</param>
        public CompaniesXmlFileMgr(IServiceModuleContext serviceModuleContext)
            : base(serviceModuleContext) {
            this.FileToMonitor = "Companies.xml";
            // Create the list to store the file monitors for each top level directory
            this.TopLevelManagers = new List<TopLevelDirectoryManager>();
        }

        /// <summary>
        /// Loads the files contents into an object used to track CounterPoint top level
        /// diectories.
        /// </summary>
        /// <param name="fullPath">Full path and filename to the file being monitored.</param>
        protected override void LoadFileContents(string fullPath) {
            XElement rootElem = XElement.Load(fullPath);
            LoadTopLevelDirs(rootElem);

            TopLevelManagers.ForEach(x => x.Start());
        }

        /// <summary>
        /// Load top level directories from the loaded file.
        /// </summary>
        /// <param name="topLevelDirectoriesElement">The top level directories element.</param>
        private void LoadTopLevelDirs(XElement topLevelDirectoriesElement) {
            IEnumerable<XElement> topLevelDirs =
                    topLevelDirectoriesElement.Elements("TopLevelDir").Select(x => x);

            if(topLevelDirs.Count() > 0) {
                // Create or update a file monitor for each top level directory found in the file
                foreach(XElement topLevelDirElem in topLevelDirs) {
                    this.AddTopLevelDirectory(topLevelDirElem);
                }

                /*
                 * Determine if any TopLevelDirectoryManager instance variables were
                 * removed from the file and, if so, remove them from the object.
                 */

                // First, get the Path attribute of each top level directory in the file...
                List<string> existingTLDs = topLevelDirs.Attributes("Path").Select(x => x.Value).ToList();
                // Next, get the paths already saved in the instance
                List<string> currentMgrs = TopLevelManagers.Select(x => x.Path).ToList();

                // Now, get the entries removed from the file
                List<string> tldRemovedFromFile = currentMgrs.Except(existingTLDs).ToList();

                // Finally, remove each TopLevelDirectoryManager not in the file
                tldRemovedFromFile.ForEach(x => RemoveTopLevelDir(x));
            }
            else {
                Log.Warn("<{0}> tag specified, but does not contain any <{1}> elements!", "TopLevelDirectories",
                    "TopLevelDir");
                TopLevelManagers.Select(x => x.Path).ToList().ForEach(x => RemoveTopLevelDir(x));
            }

            Log.Info("Currently monitoring {0} top level directories", TopLevelManagers.Count);
        }

        private void AddTopLevelDirectory(XElement topLevelDirElem) {
            string path = topLevelDirElem.Attribute("Path") != null ?
                topLevelDirElem.Attribute("Path").Value : string.Empty;

            // See if we are already tracking this top level directory...
            TopLevelDirectoryManager tldMgr = TopLevelManagers.SingleOrDefault(x =>
                x.Path == path);

            // Create a new manager if this entry was not in the internal list...
            if(null == tldMgr) {
                tldMgr = new TopLevelDirectoryManager(this._serviceModuleContext, path);

                // Add the new Top Level Dir to the List
                TopLevelManagers.Add(tldMgr);

                Log.Debug("Added top level directory [{0}] to list", path);
            }

            /*
             * If new manager, loads attributes and starts the file
             * monitor, otherwise, just reloads any attributes in case
             * they've been changed.
             */
            tldMgr.Configure(topLevelDirElem);
        }

        private void RemoveTopLevelDir(string topLevelDir) {
            // Use RemoveAll(), as this method doesn't throw an exception if the
            // item being removed doesn't exist.
            this.TopLevelManagers.Where(x => x.Path == topLevelDir).ToList().ForEach(x => x.Stop());
            int count = this.TopLevelManagers.RemoveAll(x => x.Path == topLevelDir);
            if(count > 0) {
                Log.Debug("Removed [{0}] top level directory from list", topLevelDir);
            }
        }

        /// <summary>
        /// This method is called by the integration agent to write the companies.xml file
        /// from scratch.
        /// </summary>
        public void WriteFile() {
            XElement topLevelDirectoriesElement = null;

            // Create the <TopLevelDirectories> element
            topLevelDirectoriesElement = new XElement("TopLevelDirectories");
            this.TopLevelManagers.ForEach(x => this.AddTopLevelDirectoryElement(topLevelDirectoriesElement, x));

            string fullPath = System.IO.Path.Combine(FileMonitor.PathToMonitor, FileToMonitor);

            var settings = new System.Xml.XmlWriterSettings() {
                CloseOutput = true,
                Encoding = System.Text.Encoding.ASCII,
                Indent = true,
                NamespaceHandling = System.Xml.NamespaceHandling.OmitDuplicates
            };

            Object locker = writeLocker;

            lock(locker) {
                using(System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fullPath, settings)) {

                    topLevelDirectoriesElement.Save(writer);

                    Log.Info("Successfully saved {0} file...", fullPath);
                }
            }
        }

        /// <summary>
        /// Add the TopLevelDirectory XML element to the root element.
        /// </summary>
        /// <param name="rootElement">The root element.</param>
        /// <param name="tldManager">The TLD manager.</param>
        private void AddTopLevelDirectoryElement(XElement rootElement, TopLevelDirectoryManager tldManager) {
            XElement tldElem = new XElement("TopLevelDir");
            this.AddAttribute(tldElem, "Path", tldManager.Path);
            this.AddAttribute(tldElem, "Type", tldManager.SiteType.ToString());

            this.AddCompaniesElement(tldElem, tldManager);

            rootElement.Add(tldElem);
        }

        /// <summary>
        /// Add the Companies XML element to the Top Level Directory element.
        /// </summary>
        /// <param name="rootElem">The TLD element.</param>
        /// <param name="tldManager">The TLD manager.</param>
        private void AddCompaniesElement(XElement rootElem, TopLevelDirectoryManager tldManager) {
            if(tldManager.Companies.Count > 0) {
                XElement companiesElem = new XElement("Companies");

                tldManager.Companies.ForEach(x => this.AddCompanyElement(companiesElem, x));

                rootElem.Add(companiesElem);
            }
        }

        /// <summary>
        /// Add the Company XML element to the Companies element.
        /// </summary>
        /// <param name="rootElem">The root elem.</param>
        /// <param name="company">The company.</param>
        private void AddCompanyElement(XElement rootElem, ICompany company) {
            XElement companyElem = new XElement("Company");
            this.AddAttribute(companyElem, "Alias", company.CompanyAlias);
            this.AddAttribute(companyElem, "Name", company.CompanyName);

            foreach(KeyValuePair<string, bool> kvp in company.Features) {
                this.AddAttribute(companyElem, kvp.Key, kvp.Value.ToString());
            }

            rootElem.Add(companyElem);
        }

        private void AddAttribute(XElement elem, string attrName, string attrValue) {
            if(null == elem) {
                throw new ArgumentNullException("elem", "The elem parameter cannot be null!");
            }
            else if(!string.IsNullOrEmpty(attrName) && !string.IsNullOrEmpty(attrValue)) {
                elem.Add(new XAttribute(attrName, attrValue));
            }
        }

        /// <summary>
        /// Gets the CounterPoint Core Service host application's
        /// logging mechanism; eliminates the need to repeatedly use the longer
        /// pathname (i.e. _serviceModuleContext.GetLogger()).
        /// </summary>
        private IRetailLogger Log {
            get { return this._serviceModuleContext.GetLogger(); }
        }

        /// <summary>
        /// Logs exceptions thrown throughout the code.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="exception">The exception to be logged.</param>
        private void LogException(string message, Exception exception) {
            StringBuilder errorBuilder = new StringBuilder(message);

            errorBuilder.Append(" Exception:");
            errorBuilder.Append(exception.Message);

            Exception innerException = exception.InnerException;
            while(null != innerException) {
                errorBuilder.Append(" InnerException:");
                errorBuilder.Append(innerException.Message);
                innerException = innerException.InnerException;
            }

            Log.Error(errorBuilder.ToString());
        }
    }
}
