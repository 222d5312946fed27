using System;

namespace Melbevia.Platform.Localization
{
	/// <summary>
	/// This provides a central file of literals and messages for the AppPlatform library.
	/// </summary>
	public class AppPlatformText
	{
		/// <summary>
		/// Literal for No Selection OR None.
		/// </summary>
		public static readonly string None = null;

		/// <summary>
		/// Literal for Run Report.
		/// </summary>
		public static readonly string LitRunReport = "AppPlatformText.RunReport";

		/// <summary>
		/// Literal for Close.
		/// </summary>
		public static readonly string LitClose = "AppPlatformText.Close";

		/// <summary>
		/// Literal for Selection.
		/// </summary>
		public static readonly string LitSelection = "AppPlatformText.Selection";

		/// <summary>
		/// Message for Report Generation has Failed.
		/// </summary>
		public static readonly string LitReportGenerationFailed = "AppPlatformText.310014";

		/// <summary>
		/// Literal for Export.
		/// </summary>
		public static readonly string LitExport = "AppPlatformText.310015";

		/// <summary>
		/// Literal for Save Report.
		/// </summary>
		public static readonly string LitSaveReport = "AppPlatformText.310016";

		/// <summary>
		/// Message for Unsaved Changes Exist. Do you want to save the changes?
		/// </summary>
		public static readonly string LitUnsavedChanges = "AppPlatformText.310017";

		/// <summary>
		/// Message for Error Applying Updates: {0}
		/// </summary>
		public static readonly string LitErrorApplyingUpdates = "AppPlatformText.310018";
        /// <summary>
        /// This is the literal for Report Factory DateTime
        /// </summary>
        public static readonly string LitReportFactoryDateTime = "AppPlatformText.310037";
        /// <summary>
        /// Literal for Report Factory Page
        /// </summary>
        public static readonly string LitReportFactoryPage = "AppPlatformText.310038";
        /// <summary>
        /// Literal for Report Factory Page of
        /// </summary>
        public static readonly string LitReportFactoryPageOf = "AppPlatformText.310039";

		/// <summary>
		/// Message for Validation Errors Occurred.
		/// </summary>
		public static readonly string MsgFieldLevelValidationErrors = "AppPlatformText.315001";

		/// <summary>
		/// Message for Form Has Unsaved Data. Do you want to save changes?
		/// </summary>
		public static readonly string MsgFormSwitchUnsavedChanges = "AppPlatformText.315002";

		/// <summary>
		/// Message for You do not have sufficient authority to perform the action.
		/// </summary>
		public static readonly string MsgOperInsufficientAuthority = "AppPlatformText.MsgOperInsufficientAuthority";

		/// <summary>
		/// Message for Login ID or Password is Inactive or doesn't exist. Please re-enter.
		/// </summary>
		public static readonly string MsgPasswordInvalidOrInactive = "AppPlatformText.MsgPasswordInvalidOrInactive";

		/// <summary>
		/// Message for Invalid Session. Your session has timed out. Please close the application and log in again.
		/// </summary>
		public static readonly string MsgSessionTimeout = "AppPlatformText.MsgSessionTimeout";

		/// <summary>
		/// Message for Invalid Session.  Please close the application and log in again.
		/// </summary>
		public static readonly string MsgInvalidSession = "AppPlatformText.MsgInvalidSession";

		/// <summary>
		/// Message for No Session found.  Please log in again.
		/// </summary>
		public static readonly string MsgNoSession = "AppPlatformText.MsgNoSession";
        
        /// <summary>
        /// Message for Unexpected error.
        /// </summary>
        public static readonly string MsgUnexpectedError = "AppPlatformText.MsgUnexpectedError";
	}
}
