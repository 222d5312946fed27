namespace Melbevia.Platform.Logging
{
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
