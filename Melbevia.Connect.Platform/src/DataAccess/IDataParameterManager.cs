/*
 * Declares a parameter collector: callers add named values, with or without a DbType, then read
 * them back as one array.
 */
using System.Data;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>Summary description for IDataParameterManager.</summary>
	public interface IDataParameterManager
	{
		void Clear();
		IDataParameter Add(string paramName, System.Data.DbType paramType, object paramValue);
		IDataParameter Add(string paramName, object paramValue);
		IDataParameter[] GetParameters();
		bool Contains(string paramName);
	}
}
