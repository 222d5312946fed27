/*
 * Declares the shared enumerations and the delegate type that LogFile uses for its
 * NewMessageEvent.
 */
namespace Melbevia.Platform.Logging.LogViewer
{
	// local enumerations
	public enum	EventCaptureEventType
	{
		Unknown, FormShown, FormHidden, Click, CheckedChanged, Enter, Leave, EnabledChanged,  
		SelectionChangeCommitted, TextChanged, CloseUp, ValueChanged, SelectedIndexChanged, ColumnClick,
		AfterSelect, AfterExpand, CurrentCellChanged, ToolbarClick
	}

	public delegate void LogMsgEventHandler(object sender, LogMsgEventArgs e);

	public enum	LoggingViewerText
	{
		None = 0,
		/// <summary>
		/// Later members count up by one, so LitSecurityException is 211102 and LitLogViewer is
		/// 211103.
		/// </summary>
		LitLogViewerAppTitle = 211101,
		LitSecurityException,
		LitLogViewer,
		LitStartStop,
		LitStart,
		LitStop,
		LitType,
		LitSeverity,
		LitModule,
		LitThreadId,
		LitDateTimeRange,
		LitSort,
		LitMessageLimit,
		LitUIEvent,
		LitServiceName,
		LitDateTime,
		LitMisc,
		LitThreadNbr,
		LitMessage,
		LitNoFilter,
		LitUnlimited,
		LitAscending,
		LitDescending,
		LitMsg,
		LitWeb,
		LitUI,
		LitErrorNumber,
		LitMessageText,
		LitAction,
		LitRequestURL,
		LitRequestParams,
		LitResponse,
		LitUIAction,
		LitSenderObject,
		LitSenderType,
		LitLocation,
		LitSenderParams,
		LitSourceLogFile,
		LitSeverityInfo,
		LitSeverityWarn,
		LitSeverityError,
		LitSeverityDebug,
		/// <summary>
		/// Numbering restarts here for messages, so MsgShowingNofNMessages is 222102.
		/// </summary>
		MsgSecurityException = 222101,
		MsgShowingNofNMessages
	}

	public enum	SeverityType
	{
		/// <summary>
		/// With no explicit values, Unknown is 0 and Fatal is 5.
		/// </summary>
		Unknown, Debug, Info, Warning, Error, Fatal
	}

	public enum	WebServicesEventType
	{
		Unknown, Request, Response
	}
}
