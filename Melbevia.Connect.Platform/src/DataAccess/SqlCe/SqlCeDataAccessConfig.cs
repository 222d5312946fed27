/*
 * Configures the SqlCe data-access engine: the constructor sets the engine type and the assembly
 * and class names of the connection and accessor types to use.
 */
using Melbevia.Platform.Configuration;
namespace Melbevia.Platform.DataAccess.SqlCe
{
	public class SqlCeDataAccessConfig : DataAccessConfig
  {
		public SqlCeDataAccessConfig()
		{
			this.DataAccessEngineType = DataAccessEngineType.SqlCe;

			ConnectionAssembly = "Melbevia.Connect.Platform";
			ConnectionClass = "Melbevia.Platform.DataAccess.SqlCe.SqlCeDBConnection";

			AccessorAssembly = "Melbevia.Connect.Platform";
			AccessorClass = "Melbevia.Platform.DataAccess.SqlCe.SqlCeDataAccessor";
		}
	}
}
