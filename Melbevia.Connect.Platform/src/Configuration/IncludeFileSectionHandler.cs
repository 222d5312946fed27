/*
 * Lets a configuration section point at an outside XML file. Create reads the section's Path
 * attribute, expands environment variables in it, and resolves it against the folder of the entry
 * assembly. It then reads the whole file and returns the file's root element as the section
 * object. When the Path attribute is missing, it returns null. Failures of the caught kinds are
 * thrown again as the same exception type, with the section's XML added to the message and the
 * first error kept as the inner exception.
 */
using System;
using System.Xml;
using System.Configuration;
using System.Reflection;
using System.IO;

namespace Melbevia.Platform.Configuration
{
    public class IncludeFileSectionHandler
        : IConfigurationSectionHandler
    {
        private const string PATH_ATTRIBUTE_NAME = "Path";

        /// <summary>
        /// Specialized configuration handler for external files
        /// </summary>
        /// <param name="parent">Standard param</param>
        /// <param name="configContext">
        /// Standard param
        /// </param>
        /// <param name="section">Standard param</param>
        /// <returns>
        /// The root element of the file named by the "Path" attribute.
        /// </returns>
        /// <exception cref="XmlException">
        /// XmlException - mal-formed XML in the included file
        /// </exception>
        public Object Create(Object parent, Object configContext, XmlNode section)
        {
            XmlNode tempConfig = null;

            try
            {
                // The attribute lookup is case sensitive, so a lower-case "path" is not found and
                // the method returns null.
                XmlAttribute pathAttr = section.Attributes[PATH_ATTRIBUTE_NAME];
                if (pathAttr != null)
                {
                    string path = pathAttr.Value;
                    if (path != null)
                    {
                        if (String.IsNullOrEmpty(path) == false)
                        {
                            // Expand any environment variables in the path
                            path = Environment.ExpandEnvironmentVariables(path);
                        }

                        string commonDir;

                        // GetEntryAssembly is null when no managed entry assembly exists, so the
                        // location of this code's own assembly is used instead.
                        Assembly callingEntry = Assembly.GetEntryAssembly();
                        if (callingEntry != null)
                        {
                            commonDir = callingEntry.Location;
                        }
                        else
                        {
                            Assembly callingExecuting = Assembly.GetExecutingAssembly();

                            commonDir = (callingExecuting != null)
                                            ? callingExecuting.Location
                                            : String.Empty;
                        }

                        string baseDir = Path.GetDirectoryName(commonDir);
                        // Path.Combine returns the second argument unchanged when it is rooted, so
                        // an absolute Path is used as written. A relative one such as
                        // "conf\app.config" with base "C:\svc" becomes "C:\svc\conf\app.config".
                        // An empty path is left empty, and File.OpenText then throws
                        // ArgumentException, which is rethrown below.
                        if (String.IsNullOrEmpty(baseDir) == false && String.IsNullOrEmpty(path) == false)
                        {
                            // Resolve relative paths against the assembly directory
                            path = Path.Combine(baseDir, path);
                        }

                        String configSnippit = String.Empty;

                        using (StreamReader sr = File.OpenText(path))
                        {
                            configSnippit = sr.ReadToEnd();
                        }
                        // Now load the configuration snippet
                        XmlDocument snippetDoc = new XmlDocument();
                        // With no resolver, loading fetches no external DTDs or entities
                        // referenced by the included file.
                        snippetDoc.XmlResolver = null;
                        snippetDoc.LoadXml(configSnippit);

                        tempConfig = snippetDoc.DocumentElement;
                    }
                }
            }
            catch (XmlException e)
            {
                throw new XmlException("IncludeFileSectionHandler.Create: Error parsing config section: "
                                       + section.OuterXml, e);
            }
            catch (IOException e)
            {
                // FileNotFoundException and DirectoryNotFoundException land here and come out as a
                // plain IOException, so callers can no longer catch them by their specific types.
                throw new IOException("IncludeFileSectionHandler.Create: IO exception processing config section: " +
                                      section.OuterXml, e);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new UnauthorizedAccessException(
                    "IncludeFileSectionHandler.Create: UnauthorizedAccessException exception processing config section: " +
                    section.OuterXml, e);
            }
            catch (ArgumentException e)
            {
                throw new ArgumentException(
                    "IncludeFileSectionHandler.Create: ArgumentException exception processing config section: " +
                    section.OuterXml, e);
            }
            catch (NotSupportedException e)
            {
                throw new NotSupportedException(
                    "IncludeFileSectionHandler.Create: NotSupportedException exception processing config section: " +
                    section.OuterXml, e);
            }

            return tempConfig;
        }
    }
}
