/*
 * Routes platform logging calls into log4net under the repository "IxsaVan" once an
 * InitializeLogging overload has found a log4net configuration element. The parameterless,
 * file-name and stream overloads each wrap that element in an IxsaVanLoggingConfigurator and pass
 * it to the IConfigurator overload, which applies it before enabling output. Until then, the
 * message methods write nothing and GetLogger wraps a null log.
 */
using System.IO;
using System.Xml;
using System.Configuration;
using Melbevia.Platform.Configuration;
using Melbevia.Platform.Logging;
using log4net;

namespace Melbevia.Connect.Logging
{
	public class IxsaVanLoggingProvider : ILoggingProvider, IConfigurable
	{
		/// <summary>
		/// Stays false until a configurator has run without throwing, and every message method and
		/// GetLogger check it first.
		/// </summary>
		private bool m_LoggingEnabled = false;

		#region ILoggingProvider Members

		public bool InitializeLogging(IConfigurator config)
		{
			config.Configure(this);
			m_LoggingEnabled = true;
			return m_LoggingEnabled;
		}

		public void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
		{
			if (m_LoggingEnabled)
			{
				ILog log = LogManager.GetLogger("IxsaVan", moduleName);
				// Checking the level first avoids formatting a message that log4net would discard.
				if ((log != null) && (log.IsWarnEnabled))
					log.Warn(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
			}
		}

		public void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
		{
			if (m_LoggingEnabled)
			{
				ILog log = LogManager.GetLogger("IxsaVan", moduleName);
				if ((log != null) && (log.IsInfoEnabled))
					log.Info(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
			}

		}

		public void Shutdown()
		{
			// Shuts log4net down but leaves m_LoggingEnabled true.
			LogManager.Shutdown();
		}

		public bool InitializeLogging()
		{
			// Returns false without enabling logging when the section is absent or is not an
			// XmlElement.
			XmlElement config = ConfigurationSettings.GetConfig("log4net") as XmlElement;
			if (config != null)
			{
				IxsaVanLoggingConfigurator configurator = new IxsaVanLoggingConfigurator(config);
				return this.InitializeLogging(configurator);
			}
			return false;
		}

		public bool InitializeLogging(string configFileName)
		{
			XmlDocument document = new XmlDocument();
			// A missing or malformed file throws here instead of returning false.
			document.Load(configFileName);
			return InitializeLogging(document);
		}

		public bool InitializeLogging(Stream configStream)
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities the stream refers to are not fetched.
			document.XmlResolver = null;
			document.Load(configStream);
			return InitializeLogging(document);
		}

		private bool InitializeLogging(XmlDocument document)
		{
			// The //log4net query takes the first log4net element at any depth, so it may sit
			// inside a larger document.
			XmlElement config = document.SelectSingleNode("//log4net") as XmlElement;
			if (config != null)
			{
				return this.InitializeLogging(new IxsaVanLoggingConfigurator(config));
			}
			return false;
		}

		public void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
		{
			if (m_LoggingEnabled)
			{
				ILog log = LogManager.GetLogger("IxsaVan", moduleName);
				if ((log != null) && (log.IsErrorEnabled))
					log.Error(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
			}
		}

		public void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args)
		{
			if (m_LoggingEnabled)
			{
				ILog log = LogManager.GetLogger("IxsaVan", moduleName);
				if ((log != null) && (log.IsDebugEnabled))
					log.Debug(LoggingFactory.FormatLoggingMessage(messageId, messageText, args));
			}
		}

		public ILogger GetLogger(string moduleName)
		{
			ILog log = m_LoggingEnabled == true ? LogManager.GetLogger("IxsaVan", moduleName) : null;
			return new Melbevia.Platform.Logging.Log4Net.Log4NetLogger(log);
		}

		#endregion
	}
}
