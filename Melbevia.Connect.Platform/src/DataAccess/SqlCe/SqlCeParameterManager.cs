/*
 * Collects SQL Server Compact parameters keyed by name. Each Add builds a parameter, stores it
 * under its name and returns it so the caller can adjust it further. GetParameters copies the
 * collected set into an array for a command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace Melbevia.Platform.DataAccess.SqlCe
{
    public class SqlCeParameterManager : IDataParameterManager
    {
        private Hashtable m_Parameters;

        public SqlCeParameterManager()
        {
            m_Parameters = new Hashtable();
        }
        #region IDataParameterManager Members

        public void Clear()
        {
            m_Parameters.Clear();
        }

        public IDataParameter Add(string paramName, DbType paramType, object paramValue)
        {
            SqlCeParameter result = new SqlCeParameter();
            result.ParameterName = paramName;
            result.DbType = paramType;
            result.Value = paramValue;

            // Assigning through the indexer replaces any earlier parameter with the same name
            // instead of throwing, so the last Add wins.
            m_Parameters[paramName] = result;
            return result;
        }

        public IDataParameter Add(string paramName, object paramValue)
        {
            SqlCeParameter result = new SqlCeParameter();
            result.ParameterName = paramName;
            result.Value = paramValue;

            m_Parameters[paramName] = result;
            return result;
        }

        public IDataParameter[] GetParameters()
        {
            IDataParameter[] result = new IDataParameter[m_Parameters.Count];
            // Hashtable order is unspecified, so the array does not follow the order in which
            // parameters were added.
            m_Parameters.Values.CopyTo(result, 0);
            return result;
        }

        public bool Contains(string paramName)
        {
            return m_Parameters.Contains(paramName);
        }

        #endregion
    }
}
