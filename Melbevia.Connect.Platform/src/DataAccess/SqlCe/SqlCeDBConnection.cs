/*
 * Supplies the base data access layer with SQL Server Compact connections built from the base
 * class's m_FullConnectionString, and reports that transactions are supported.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;

namespace Melbevia.Platform.DataAccess.SqlCe
{
    public class SqlCeDBConnection :
        BaseDBConnection
    {
		#region Overidden Properties/Functions
        protected override IDbConnection GetConnection()
        {
            IDbConnection connection = null;
            try
            {
                // The connection is only created here, not opened. A SqlCeException from the
                // constructor is rewrapped as a DataAccessException.
                connection = new SqlCeConnection(this.GetConnectionString());
            }
            catch (SqlCeException e)
            {
                throw DataAccessException.Create("Exception in GetConnection", e);
            }
            return connection;
        }

        protected override string GetConnectionString()
        {
            return m_FullConnectionString;
        }

		public override bool SupportsTransactions
		{
			get
			{
				return true;
			}
		}
		#endregion
	}
}
