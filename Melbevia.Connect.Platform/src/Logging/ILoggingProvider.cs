using Melbevia.Platform.Configuration;

namespace Melbevia.Platform.Logging
{
	/// <summary>
	/// Integration mechanism for the logging provider.
	/// 
	/// Remarks:
	/// This interface and corresponding assembly has been developed as 
	/// a standard logging framework. Logging is a cross-cutting-concern and
	/// should be such that it can be easily plugged into other modules.
	/// 
	/// This interface specifies services that the logging framework provider
	/// must have.
	/// 
	/// Logging output is controlled by the application configuration file.
	/// Enabling or disabling at varying levels of detail.
	/// 
	/// Period, throughout the code is recommended for finer details that 
	/// deviate from normal logging style.
	/// </summary>
	public interface ILoggingProvider : IConfigurable
	{
		/// <summary>Initializes the log.</summary>
		bool InitializeLogging();
		bool InitializeLogging(IConfigurator configurator);
		
		/// <summary>Shuts down the log.</summary>
		void Shutdown();

		/// <summary>Displays an informational message.</summary>
		/// <param name="moduleName">Name of the module the call originated from</param>
		/// <param name="detailLevel">Level of detail required to see this message</param>
		/// <param name="messageId">Message ID from the localization id</param>
		/// <param name="messageText">Message text</param>
		/// <param name="args">Variable list of arguments for locing string formatting</param>
		void InfoMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args );

		/// <summary>Displays a warning message.</summary>
		/// <param name="moduleName">Name of the module the call originated from</param>
		/// <param name="detailLevel">Level of detail required to see this message</param>
		/// <param name="messageId">Message ID from the localization id</param>
		/// <param name="messageText">Message text</param>
		/// <param name="args">Variable list of arguments for locing string formatting</param>
		void WarningMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args );

		/// <summary>Displays an error message.</summary>
		/// <param name="moduleName">Name of the module the call originated from</param>
		/// <param name="detailLevel">Level of detail required to see this message</param>
		/// <param name="messageId">Message ID from the localization id</param>
		/// <param name="messageText">Message text</param>
		/// <param name="args">Variable list of arguments for locing string formatting</param>
		void ErrorMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args );

		/// <summary>Displays a debug message.</summary>
		/// <param name="moduleName">Name of the module the call originated from</param>
		/// <param name="detailLevel">Level of detail required to see this message</param>
		/// <param name="messageId">Message ID from the localization id</param>
		/// <param name="messageText">Message text</param>
		/// <param name="args">Variable list of arguments for locing string formatting</param>
		void DebugMessage(string moduleName, LoggingLevel detailLevel, int messageId, string messageText, params object[] args );
		
		/// <summary>Gets the logger to use on the local class level. If specified, this logger 
		/// will log automatically with the specified class name.</summary>
		/// <param name="moduleName">Name of the module to obtain a logger for</param>
		ILogger GetLogger(string moduleName);
	}

	/// <summary>Level of logging detail</summary>
	public enum LoggingLevel
	{
		/// <summary>Only display important messages</summary>
		IMPORTANT = 0x0001,
		/// <summary>Standard logging level, lower than this and more detailed information is shown</summary>
		STD = 0x80/2,
		/// <summary>Trace all debug information</summary>
		TRACE = 0xFF/2
	}
}
