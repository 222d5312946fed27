using System;

namespace Melbevia.Platform.DataAccess.SqlServer
{
	/// <summary>
	/// This class is provided for backward compatibility with the AppUtil BaseDataAccessLayer class.
	/// It basically just extends the <see cref="SqlServerDataAccessor"/> class.
	/// </summary>
    [Obsolete("Replaced by SqlServerDataAccessor class")]
	public class BaseDataAccessLayer : SqlServerDataAccessor
	{
        /// <summary>
        /// Constructs a new instance of the BaseDataAccessLayer class.
        /// </summary>
		public BaseDataAccessLayer()
		{
		}
	}
}
