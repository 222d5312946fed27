namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// This is a list of the different <see cref="IDataAccessor">IDataAccessor</see> implementations supported by this library.
	/// </summary>
	public enum DataAccessEngineType
	{
		/// <summary>Use when type is unknown,or don't care about type of database.</summary>
		Unknown = 0,
		/// <summary>The Microsoft SQL Server database engine (including MSDE)</summary>
		SqlServer = 1,
		/// <summary>The OLE DB database access layer</summary>
		OleDb = 2,
		/// <summary>The open data base connectivity DBF file parser</summary>
		OdbcDbf = 3,
		/// <summary>The Microsoft SQL Server Mobile (Windows CE) database engine</summary>
		SqlCe = 4,
	}
}
