/*
 * Extends the data access exception with a list of per-column validation entries that callers add
 * one at a time and read back as an array. The list is created only on the first AddErrorEntry, so
 * until then HasColumnErrors is false and ColumnErrors is null rather than empty.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Melbevia.Platform.DataAccess
{
	[Serializable]
	public class DataAccessValidationException : DataAccessException
	{
		private ArrayList m_ColumnErrors;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public DataAccessValidationException(){}

		/// <summary>
		/// Custom Constructor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public DataAccessValidationException(string message, Exception innerException) : base (message, innerException){}

		/// <summary>
		/// Custom Serialization Constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DataAccessValidationException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Custom Constructor
		/// </summary>
		/// <param name="message"></param>
		public DataAccessValidationException(string message) : base(message) {}

		public bool HasColumnErrors 
		{
			get 
			{
				if(m_ColumnErrors == null) 
				{
					return false;
				}
				else 
				{
					return (m_ColumnErrors.Count > 0);	
				}
			}
		}

		public DataAccessExceptionEntry[] ColumnErrors 
		{
			get 
			{
				if(m_ColumnErrors !=null) 
				{
					// Copies into a new array on each call, so changing the returned array does
					// not alter the stored list.
					DataAccessExceptionEntry[] errorEntries = new DataAccessExceptionEntry[m_ColumnErrors.Count];
					m_ColumnErrors.CopyTo(errorEntries, 0);

					return errorEntries;
				}
				else 
				{
					return null;
				}
			}
		}

		public void AddErrorEntry(DataAccessExceptionEntry errorEntry) 
		{
			// Creates the list lazily. Entries keep their insertion order, and duplicates are
			// kept.
			if(m_ColumnErrors == null) 
			{
				m_ColumnErrors = new System.Collections.ArrayList();
			}
			m_ColumnErrors.Add(errorEntry);
		}
	}
}
