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

	/// <summary>This enumeration contains all the event types to
	/// capture or log into the log file.</summary>
	public enum EventCaptureEventType
	{
		/// <summary>When an unknown/unimplemented value is specified, Unknown should be used</summary>
		Unknown = 0,
		/// <summary>Event for when a Form OnShown method is called</summary>
		FormShown,
		/// <summary>Event for when a Form OnHidden method is called</summary>
		FormHidden,
		/// <summary>Event for when a Control OnClick method is called</summary>
		Click,
		/// <summary>Event for when a Control CheckChanged method is called</summary>
		CheckedChanged,
		/// <summary>Event for when a Control OnEnter method is called</summary>
		Enter,
		/// <summary>Event for when a Control OnLeave method is called</summary>
		Leave,
		/// <summary>Event for when a Control OnEnabledChanged method is called</summary>
		EnabledChanged,
		/// <summary>Event for when a ComboBox SelectionChangeCommitted method is called</summary>
		SelectionChangeCommitted,
		/// <summary>Event for when a ComboBox TextChanged method is called</summary>
		TextChanged,
		/// <summary>Event for when a ComboBox CloseUp method is called</summary>
		CloseUp,
		/// <summary>Event for when a ComboBox ValueChanged method is called</summary>
		ValueChanged,
		/// <summary>Event for when a ComboBox SelectedIndexChanged method is called</summary>
		SelectedIndexChanged,
		/// <summary>Event for when a ToolStripMenu column click method is called</summary>
		ColumnClick,
		/// <summary>Event for when a TreeView AfterSelect method is called</summary>
		AfterSelect,
		/// <summary>Event for when a TreeView AfterExpand method is called</summary>
		AfterExpand,
		/// <summary>Event for when a DataGrid CurrentCellChanged method is called</summary>
		CurrentCellChanged,
		/// <summary>Event for when a Control's Toolbar Click method is called</summary>
		ToolbarClick,
	}
}
