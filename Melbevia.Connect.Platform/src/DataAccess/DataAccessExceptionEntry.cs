/*
 * Pairs a column name with its error message; both are set only by the constructor and have no
 * setters, so an entry cannot change once built.
 */
using System;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// One per-column error of a <see cref="DataAccessValidationException"/>.
	/// </summary>
	[Serializable]
	public class DataAccessExceptionEntry
	{
		private string m_ColumnName;
		private string m_Message;

		/// <summary>
		/// Stores either argument as given, null included, without checking it.
		/// </summary>
		public DataAccessExceptionEntry(string columnName, string message)
		{
			m_ColumnName = columnName;
			m_Message = message;
		}

		public string ColumnName
		{
			get { return m_ColumnName; }
		}

		public string Message
		{
			get { return m_Message; }
		}
	}
}
