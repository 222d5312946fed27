/*
 * Stand-in for System.Data.SqlServerCe.SqlCeProviderFactory: the ADO.NET provider factory registered under the
 * invariant name "System.Data.SqlServerCe.3.5" (DbProviderFactories in the app config). It makes the stand-in's
 * connections, commands and parameters, and answers Entity Framework (System.Data.Entity) with its
 * DbProviderServices, so that an EntityConnection with that provider name runs on the SQLite file.
 */
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeProviderFactory : DbProviderFactory, IServiceProvider
	{
		public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

		static SqlCeProviderFactory()
		{
			AppDomain.CurrentDomain.ResourceResolve += EntityFrameworkSchemas.Resolve;
		}

		private SqlCeProviderFactory()
		{
		}

		public override DbConnection CreateConnection()
		{
			return new SqlCeConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SqlCeCommand();
		}

		public override DbParameter CreateParameter()
		{
			return new SqlCeParameter();
		}

		public object GetService(Type serviceType)
		{
			return serviceType == typeof(DbProviderServices) ? SqlCeProviderServices.Instance : null;
		}
	}
}
