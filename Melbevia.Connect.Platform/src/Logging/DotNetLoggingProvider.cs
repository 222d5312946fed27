using System;
using System.IO;
using System.Xml;
using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging
{
	/// <summary>
	/// Logging provider handing out the <see cref="DotNetLogger"/> of the <see cref="DotNetLoggingManager"/>
	/// (configured by a <see cref="DotNetLoggingConfigurator"/> or by DotNetLoggingManager.Configure).
	/// </summary>
	public class DotNetLoggingProvider : ILoggingProvider
	{
		#region ILoggingProvider Members
		/// <summary>Initializes logging with the file set through DotNetLoggingManager.Configure (or the default)</summary>
		public bool InitializeLogging()
		{
			return true;
		}

		/// <summary>Initializes logging from the dotnetlogging element of the XML file</summary>
		public bool InitializeLogging(string configFileName)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configFileName);
			return InitializeLogging(document);
		}

		/// <summary>Initializes logging from the dotnetlogging element of the XML stream</summary>
		public bool InitializeLogging(Stream configStream)
		{
			XmlDocument document = new XmlDocument();
			document.Load(configStream);
			return InitializeLogging(document);
		}

		private bool InitializeLogging(XmlDocument document)
		{
			XmlElement xml = document.SelectSingleNode("//dotnetlogging") as XmlElement;
			return (xml != null) && InitializeLogging(new DotNetLoggingConfigurator(xml));
		}

		/// <summary>Initializes logging through the configurator</summary>
		public bool InitializeLogging(IConfigurator configurator)
		{
			configurator.Configure(this);
			return true;
		}

		public void Shutdown()
		{
			DotNetLoggingManager.Shutdown();
		}

		public void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
		{
			((DotNetLogger)GetLogger(moduleName)).WriteLine("INFO", LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
		}

		public void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
		{
			((DotNetLogger)GetLogger(moduleName)).WriteLine("WARN", LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
		}

		public void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
		{
			((DotNetLogger)GetLogger(moduleName)).WriteLine("ERROR", LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
		}

		public void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params Object[] args)
		{
			((DotNetLogger)GetLogger(moduleName)).WriteLine("DEBUG", LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
		}

		public ILogger GetLogger(string moduleName)
		{
			return DotNetLoggingManager.GetLogger(moduleName);
		}
		#endregion
	}
}
