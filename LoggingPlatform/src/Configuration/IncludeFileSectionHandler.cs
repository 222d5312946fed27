/*
 * Reads an XML file named by the section's Path attribute and returns that file's root element in
 * place of the section itself. Before opening the file it sets the process working directory to
 * the folder of the entry assembly, or of the executing assembly if there is none, so a relative
 * Path resolves against that folder. XML, IO, access, argument and not-supported errors are
 * rethrown as the same type, with the section's XML in the message and the first error as inner
 * exception.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Reflection;
using System.Security;

namespace Melbevia.Platform.Configuration
{
	public class IncludeFileSectionHandler : IConfigurationSectionHandler
	{
		private const string PATH_ATTRIBUTE_NAME = "Path";

        #region IConfigurationSectionHandler Members

        /// <summary>
        /// The result is null when the section has no Path attribute, and otherwise the included
        /// document's root element.
        /// </summary>
        public object Create(object parent, object configContext, XmlNode section)
        {
            XmlNode theNode = null;

            try
            {
                XmlAttribute attribute = section.Attributes[PATH_ATTRIBUTE_NAME];
                if (attribute != null)
                {
                    string appPath = attribute.InnerXml;
                    if (appPath != null)
                    {
                        // Set working directory for file references (needs fully qualified name)
                        string currentAssemblyDir = string.Empty;
                        // GetEntryAssembly returns null when no managed entry point started the
                        // process, so the executing assembly's location is used instead.
                        Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
                        if (asm != null)
                        {
                            currentAssemblyDir = asm.Location;
                        }
                        else
                        {
                            asm = System.Reflection.Assembly.GetExecutingAssembly();
                            if (asm != null)
                            {
                                currentAssemblyDir = asm.Location;
                            }
                        }

                        // This changes the current directory for the whole process, not just this
                        // call, so later relative paths elsewhere also resolve against the
                        // assembly folder.
                        System.Environment.CurrentDirectory = Path.GetDirectoryName(currentAssemblyDir);

                        string fileText = string.Empty;
                        using (StreamReader sr = File.OpenText(appPath))
                        {
                            fileText = sr.ReadToEnd();
                        }

                        XmlDocument doc = new XmlDocument();
                        // With no resolver, external DTDs and entities in the included file are
                        // not fetched.
                        doc.XmlResolver = null;
                        doc.LoadXml(fileText);
                        theNode = doc.DocumentElement;
                    }
                }       
            }
            catch (XmlException xmle)
            {
                // Exception types other than the five caught here pass through unwrapped.
                throw new XmlException(String.Format("IncludeFileSectionHandler.Create: Error parsing config section: {0}", section.OuterXml), xmle);
            }
            catch (IOException ioe)
            {
                throw new IOException(String.Format("IncludeFileSectionHandler.Create: IO exception processing config section: {0}", section.OuterXml), ioe);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new UnauthorizedAccessException(String.Format("IncludeFileSectionHandler.Create: UnauthorizedAccessException exception processing config section: {0}", section.OuterXml), uae);
            }
            catch (ArgumentException ae)
            {
                throw new ArgumentException(String.Format("IncludeFileSectionHandler.Create: ArgumentException exception processing config section: {0}", section.OuterXml), ae);
            }
            catch (NotSupportedException nse)
            {
                throw new NotSupportedException(String.Format("IncludeFileSectionHandler.Create: NotSupportedException exception processing config section: {0}", section.OuterXml), nse);
            }
            return theNode;
        }

        #endregion
    }
}
