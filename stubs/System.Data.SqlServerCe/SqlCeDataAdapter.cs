/*
 * Stand-in for System.Data.SqlServerCe.SqlCeDataAdapter: fills DataSets from and updates them through
 * SqlCeCommands (the work is the base DbDataAdapter's).
 */
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeDataAdapter : DbDataAdapter
	{
		public SqlCeDataAdapter()
		{
		}
	}
}
