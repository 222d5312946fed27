using System;
using System.Data;

namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// Base of the data accessors: the parameter look-ups of <see cref="IDataAccessor"/>, and the calls without
	/// command parameters that the persistence classes make.
	/// </summary>
	public abstract class BaseDataAccessor
	{
		/// <summary>
		/// Returns the parameter with the given name (SQL parameter names ignore case), or null.
		/// </summary>
		public IDataParameter FindParameter(IDataParameter[] commandParameters, string paramName)
		{
			if (commandParameters != null)
			{
				foreach (IDataParameter parameter in commandParameters)
				{
					if (parameter != null && String.Compare(parameter.ParameterName, paramName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return parameter;
					}
				}
			}
			return null;
		}

		public bool DoesParameterExist(IDataParameter[] commandParameters, string paramName)
		{
			return (FindParameter(commandParameters, paramName) != null);
		}

		public object ExecuteScalar(IBaseDBConnection connection, CommandType commandType, string commandText)
		{
			return ((IDataAccessor) this).ExecuteScalar(connection, commandType, commandText, null);
		}

		public void FillDataset(IBaseDBConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
		{
			((IDataAccessor) this).FillDataset(connection, commandType, commandText, dataSet, tableNames, null);
		}
	}
}
