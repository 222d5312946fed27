using System;
using System.Collections;
using System.Xml;

namespace Melbevia.Platform.Logging.LogViewer
{
	/// <summary>
	/// This class provides read/write access to the LogViewer configuration file.
	/// </summary>
	public class LogViewerConfig 
    {
        private string m_TestingXMLString; // Normally null unless we use it as a testing harness
		private XmlNode m_ConfigNode;
		private string m_LastResult;
		private ArrayList m_LogLocations;

	    public LogViewerConfig()
	    {
			m_LogLocations = new ArrayList();
			m_LastResult = "";
            m_TestingXMLString = "";

	    }
        public XmlNode ConfigNode
        {
            // NOTE: We don't provide a get for this property
            // because this object only deals with 'part' of the
            // whole XML Configuration file.
            set
            {
                m_ConfigNode = value;
            }
        }

        public string[] LogLocations
        {
            // We're returning the "LogLocations" node which contains multiple
            // LogLocation nodes. Each LogLocation node will contain a file 
            // path and a file pattern that will be used to find log files.

            // Returns null if there are no results
            get
            {
                    // Return the log locations as an array.
                    if(m_LogLocations.Count > 0)
                    {
                        string[] Results = new String[m_LogLocations.Count];
                        Results = (string[])m_LogLocations.ToArray(typeof(String));
                        return Results;
                    }
                    else
                        return null;
                }
        }

	    public string LastResult
	    {
		    get {return m_LastResult;}
	    }
        
        public string TestingXMLString
        {
            set { m_TestingXMLString = value; }
        }

	    public bool ReadConfiguration()
	    {
			bool bResults = false;

		    try 
		    {
                XmlDocument xDoc = new XmlDocument();
                xDoc.XmlResolver = null;
                XmlNode xNode;
                if (m_TestingXMLString.Length == 0)
                {
                    xNode = xDoc.ImportNode(m_ConfigNode, true);
                    xDoc.AppendChild(xNode);
                }
                else
                {
                    xDoc.LoadXml(m_TestingXMLString);
                }
				//  Log Locations nodes are in here...
				m_LogLocations.Clear();
                XmlNodeList nodes;
                nodes = xDoc.DocumentElement.SelectNodes("LogLocations/LogLocation");
                if (nodes.Count > 0)
                {
                    string logLocation;
                    foreach (XmlNode aNode in nodes)
                    {
                        logLocation = GetNodeText(aNode);
                        if (logLocation.Length > 0)
                        {
                            m_LogLocations.Add(logLocation);
                        }
                    }
                }

				bResults = true;
            }
            catch (XmlException xmlExcep)
            {
				bResults = false;
                m_LastResult = String.Format(@"XmlException: Error parsing in LogViewerConfig.ReadConfiguration: {0}",
                    xmlExcep.Message);
            }
            catch (System.Xml.XPath.XPathException xpathExcep)
            {
				bResults = false;
                m_LastResult = String.Format(@"XPathException: exception in LogViewerConfig.ReadConfiguration: {0}",
                    xpathExcep.Message);
            }
            catch (InvalidOperationException invOpExcep)
            {
				bResults = false;
                m_LastResult = String.Format("InvalidOperationException exception in LogViewerConfig.ReadConfiguration: {0}",
                    invOpExcep.Message);
            }
            catch (ArgumentException argExcep)
            {
				bResults = false;
                m_LastResult = String.Format(@"ArgumentException exception in LogViewerConfig.ReadConfiguration: {0}",
					argExcep.Message);
            }
            return bResults;
	    }

	    public string GetNodeText(XmlNode currNode)
        {
            string strResults = "";
            try
            {
                int indexOf;
                indexOf = currNode.InnerXml.IndexOf("<");
                if (indexOf > 0)
                {
                    strResults = currNode.FirstChild.Value.TrimEnd();
                }
                else
                {
                    strResults = currNode.InnerText;
                }
            }
            catch (NullReferenceException) { }
            return strResults;
        }

    }
}
