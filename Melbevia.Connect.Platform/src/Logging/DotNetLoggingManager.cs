using System;
using System.IO;
using System.Xml;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging
{
	/// <summary>Summary description for DotNetLoggingManager.</summary>
	public class DotNetLoggingManager
	{
		private static DotNetLogger s_DotNetLogger;
		private static string s_FileName;
		
		/// <summary>Constructs a new instance of the DotNetLoggingManager</summary>
		public DotNetLoggingManager()
		{
		}

		#region Shutdown Method
		/// <summary>
		/// Shutdowns the logging component gracefully. This will free up
		/// any resources utilized by the logging component.
		/// </summary>
		public static void Shutdown()
		{
		}
		#endregion
		
		#region GetLogger Methods
		/// <summary>
		/// Method that will retrieve the logger for the system.
		/// This could either be a special logger assigned for
		/// an application or a platform logger for the platform
		/// utilities application.
		/// </summary>
		/// <returns>An instance of an ILogger</returns>
		public static ILogger GetLogger()
		{
			return GetLogger(string.Empty);
		}

		/// <summary>
		/// Method that will retrieve the logger for the system.
		/// This could either be a special logger assigned for
		/// an application or a platform logger for the platform
		/// utilities application.
		/// </summary>
		/// <param name="name">Name to set the logger to</param>

		/// <returns>An instance of an ILogger</returns>
		public static ILogger GetLogger(string name)
		{
			// Only set it if it hasn't already been assigned
			if (s_DotNetLogger == null)
			{
				s_DotNetLogger = new DotNetLogger(FileName, name);
			}

			return s_DotNetLogger;
		}
		#endregion
		
		#region Filename Property/Methods
		/// <summary>Property to determine the logger file name</summary>
        public static string FileName
		{
			get
			{
                // If we don't have a name, use the executable name + .log
                if ((s_FileName == null) || s_FileName.Equals(string.Empty))
                {
                    s_FileName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".log";
                }

				return s_FileName;
			}
		}

		/// <summary>Method that configures the Logger utility</summary>
		/// <param name="fileName">Name of logger file to use</param>
		public static void Configure(string fileName)
		{
			s_FileName = fileName;
		}

		/// <summary>Method that configures the Logger utility</summary>
		/// <param name="element">XmlElement to configure within</param>
		public static void Configure(XmlElement element)
		{
			XmlNodeList nodes = element.SelectNodes("//dotnetlogging/param[@name='File']");
			foreach (XmlNode node in nodes)
			{
				s_FileName = node.Attributes["value"].Value;
			}
		}
		#endregion
	}
}
