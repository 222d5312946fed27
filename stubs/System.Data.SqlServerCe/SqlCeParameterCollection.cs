/*
 * Stand-in for System.Data.SqlServerCe.SqlCeParameterCollection: the parameters of a SqlCeCommand, by
 * position or by name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Keeps the parameters in a list. A name that is not found gives index -1, so looking up,
	/// setting or removing by that name throws ArgumentOutOfRangeException from the list.
	/// </summary>
	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		private readonly List<SqlCeParameter> m_Parameters = new List<SqlCeParameter>();

		public override int Count
		{
			get { return m_Parameters.Count; }
		}

		public override object SyncRoot
		{
			get { return ((ICollection) m_Parameters).SyncRoot; }
		}

		public override int Add(object value)
		{
			m_Parameters.Add((SqlCeParameter) value);
			return m_Parameters.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
			{
				Add(value);
			}
		}

		public override void Clear()
		{
			m_Parameters.Clear();
		}

		public override bool Contains(object value)
		{
			return m_Parameters.Contains(value as SqlCeParameter);
		}

		public override bool Contains(string value)
		{
			return IndexOf(value) >= 0;
		}

		public override void CopyTo(Array array, int index)
		{
			((ICollection) m_Parameters).CopyTo(array, index);
		}

		public override IEnumerator GetEnumerator()
		{
			return m_Parameters.GetEnumerator();
		}

		public override int IndexOf(object value)
		{
			return m_Parameters.IndexOf(value as SqlCeParameter);
		}

		public override int IndexOf(string parameterName)
		{
			return m_Parameters.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
		}

		public override void Insert(int index, object value)
		{
			m_Parameters.Insert(index, (SqlCeParameter) value);
		}

		public override void Remove(object value)
		{
			m_Parameters.Remove(value as SqlCeParameter);
		}

		public override void RemoveAt(int index)
		{
			m_Parameters.RemoveAt(index);
		}

		public override void RemoveAt(string parameterName)
		{
			m_Parameters.RemoveAt(IndexOf(parameterName));
		}

		protected override DbParameter GetParameter(int index)
		{
			return m_Parameters[index];
		}

		protected override DbParameter GetParameter(string parameterName)
		{
			return m_Parameters[IndexOf(parameterName)];
		}

		protected override void SetParameter(int index, DbParameter value)
		{
			m_Parameters[index] = (SqlCeParameter) value;
		}

		protected override void SetParameter(string parameterName, DbParameter value)
		{
			m_Parameters[IndexOf(parameterName)] = (SqlCeParameter) value;
		}
	}
}
