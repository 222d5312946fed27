/*
 * Stand-in for System.Data.SqlServerCe.SqlCeException: an error from the SQLite database that stands in for
 * the SQL CE file (the SqliteException is the inner exception).
 */
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	[Serializable]
	public sealed class SqlCeException : DbException
	{
		public SqlCeException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
