using System;
using System.Collections;
using System.Data.SqlServerCe;

namespace Microsoft.ApplicationBlocks.Data
{
	/// <summary>
	/// SqlCeHelperParameterCache provides functions to leverage a
	/// static cache of command parameters.
	/// Parameter discovery for stored procedures is not supported for a SqlCe database.
	/// </summary>
	public sealed class SqlCeHelperParameterCache
	{
		#region private methods, variables, and constructors

		//Since this class provides only static methods, make the default constructor private to prevent
		//instances from being created with "new SqlCeHelperParameterCache()".
		private SqlCeHelperParameterCache() {}

		private static Hashtable paramCache = Hashtable.Synchronized(new Hashtable());

		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        private static SqlCeParameter[] DiscoverSpParameterSet(SqlCeConnection connection, string spName, bool includeReturnValueParameter) 
		{ 
			throw new NotImplementedException("Not implemented for SqlCe");	
		}
		#endregion private buffers, variables, and constructors

		#region caching functions

		///<summary>
		/// Deep copy of cached SqlCeParameter array
		///</summary>
		///<param name="originalParameters"></param>
		///<returns></returns>
        private static SqlCeParameter[] CloneParameters(SqlCeParameter[] originalParameters)
		{
			SqlCeParameter[] clonedParameters = new SqlCeParameter[originalParameters.Length];

			for (int i = 0, j = originalParameters.Length; i < j; i++)
                clonedParameters[i] = (SqlCeParameter)((ICloneable)originalParameters[i]).Clone();

			return clonedParameters;
		}

		/// <summary>
		/// add parameter array to the cache
		/// </summary>
		/// <param name="connectionString">a valid connection string for a SqlCeConnection</param>
		/// <param name="commandText">the T-SQL command</param>
		/// <param name="commandParameters">an array of SqlCeParameters to be cached</param>
		public static void CacheParameterSet(string connectionString, string commandText, params SqlCeParameter[] commandParameters)
		{
			if ((connectionString == null) || (connectionString.Length == 0)) throw new ArgumentNullException("connectionString");
			if ((commandText == null) || (commandText.Length == 0)) throw new ArgumentNullException("commandText");

			string hashKey = connectionString + ":" + commandText;			

            paramCache[hashKey] = commandParameters;
		}
		
		/// <summary>
		/// Retrieve cached parameters
		/// </summary>
		/// <param name="connectionString">A valid connection string for a SqlCeConnection</param>
		/// <param name="commandText">The T-SQL command</param>
		/// <returns>An array of SqlCeParameters, or null if none are cached</returns>
        public static SqlCeParameter[] GetCachedParameterSet(string connectionString, string commandText)
		{
			if ((connectionString == null) || (connectionString.Length == 0)) throw new ArgumentNullException("connectionString");
			if ((commandText == null) || (commandText.Length == 0)) throw new ArgumentNullException("commandText");

			string hashKey = connectionString + ":" + commandText;

            SqlCeParameter[] cachedParameters = paramCache[hashKey] as SqlCeParameter[];
			if (cachedParameters == null) 
			{
				return null;
			}
            return CloneParameters(cachedParameters);
		}
		#endregion caching functions

		#region Parameter Discovery Functions

		/// <summary>
		/// Not supported for a SqlCe database; always throws.
		/// </summary>
		/// <param name="connectionString">a valid connection string for a SqlCeConnection</param>
		/// <param name="spName">the name of the stored procedure</param>
		/// <returns>an array of SqlCeParameters</returns>
		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        public static SqlCeParameter[] GetSpParameterSet(string connectionString, string spName) 
		{
			throw new NotImplementedException("Not implemented for SqlCe");
		}

		/// <summary>
		/// Not supported for a SqlCe database; always throws.
		/// </summary>
		/// <param name="connectionString">a valid connection string for a SqlCeConnection</param>
		/// <param name="spName">the name of the stored procedure</param>
		/// <param name="includeReturnValueParameter">a bool value indicating whether the return value parameter should be included in the results</param>
		/// <returns>an array of SqlCeParameters</returns>
		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        public static SqlCeParameter[] GetSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
		{
			throw new NotImplementedException("Not implemented for SqlCe");

		}

		/// <summary>
		/// Not supported for a SqlCe database; always throws.
		/// </summary>
		/// <param name="connection">a valid SqlCeConnection object</param>
		/// <param name="spName">the name of the stored procedure</param>
		/// <returns>an array of SqlCeParameters</returns>
		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        internal static SqlCeParameter[] GetSpParameterSet(SqlCeConnection connection, string spName)
		{
			throw new NotImplementedException("Not implemented for SqlCe");

		}

		/// <summary>
		/// Not supported for a SqlCe database; always throws.
		/// </summary>
		/// <param name="connection">a valid SqlCeConnection object</param>
		/// <param name="spName">the name of the stored procedure</param>
		/// <param name="includeReturnValueParameter">a bool value indicating whether the return value parameter should be included in the results</param>
		/// <returns>an array of SqlCeParameters</returns>
		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        internal static SqlCeParameter[] GetSpParameterSet(SqlCeConnection connection, string spName, bool includeReturnValueParameter)
		{
			throw new NotImplementedException("Not implemented for SqlCe");

		} 

		/// <summary>
		/// Not supported for a SqlCe database; always throws.
		/// </summary>
		/// <param name="connection">a valid SqlCeConnection object</param>
		/// <param name="spName">the name of the stored procedure</param>
		/// <param name="includeReturnValueParameter">a bool value indicating whether the return value parameter should be included in the results</param>
		/// <returns>an array of SqlCeParameters</returns>
		[Obsolete("Stored Procedures not supported for a SqlCe database")]
        private static SqlCeParameter[] GetSpParameterSetInternal(SqlCeConnection connection, string spName, bool includeReturnValueParameter)
		{
			throw new NotImplementedException("Not implemented for SqlCe");
		} 

		#endregion Parameter Discovery Functions
	}
}
