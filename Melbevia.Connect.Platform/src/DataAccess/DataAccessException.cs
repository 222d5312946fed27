/*
 * Wraps data-layer failures in one exception type whose message carries the original exception's
 * type and text, and whose SqlErrorNumber reads the database error number from a wrapped
 * SqlException.
 */
using System;
using System.Runtime.Serialization;
using System.Data.SqlClient;

namespace Melbevia.Platform.DataAccess
{
	[Serializable]
	public class DataAccessException : ApplicationException
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DataAccessException(){}

		/// <summary>
		/// Custom Constructor
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public DataAccessException(string message, Exception innerException) : base (message, innerException){}

		/// <summary>
		/// Custom Serialization Constructor
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected DataAccessException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <summary>
		/// Custom Constructor
		/// </summary>
		/// <param name="message"></param>
		public DataAccessException(string message) : base(message) {}

		/// <summary>
		/// Returns the number of the first error in a wrapped SqlException, or 0 when the inner
		/// exception is missing, is not a SqlException, or holds no errors.
		/// </summary>
		public int SqlErrorNumber
		{
			get
			{
				int errorNumber = 0;
				SqlException sqlException = this.InnerException as SqlException;
				if(sqlException != null && sqlException.Errors.Count > 0)
				{
					errorNumber = sqlException.Errors[0].Number;
				}
				return errorNumber;
			}
		}

		/// <summary>
		/// Appends the original exception's type and message. For example, "Save failed" with an
		/// InvalidOperationException whose message is "Bad" gives "Save failed:
		/// System.InvalidOperationException: Bad". A null origException leaves the message
		/// unchanged.
		/// </summary>
		public static DataAccessException Create(string message, Exception origException) 
		{
			string msg;
			if(origException != null) 
			{
				msg = message + ": " + origException.GetType() + ": " + origException.Message;
			}
			else 
			{
				msg = message;
			}
		
			return new DataAccessException(msg, origException);
		}    
	}
}
