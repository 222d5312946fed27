/*
 * Base for configurators that work from a DataSet given at construction.
 */
using System.Data;

namespace Melbevia.Platform.Configuration
{
	public abstract class DatabaseConfigurator : Configurator
	{
		protected DataSet DataSet;

		public DatabaseConfigurator(DataSet dataset)
		{
			DataSet = dataset;
		}
	}
}
