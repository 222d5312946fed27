/*
 * Stand-in for the Entity Framework provider services of SQL Server Compact 3.5 (System.Data.Entity's
 * DbProviderServices for "System.Data.SqlServerCe.3.5"): the provider manifest (the SQL CE store types of
 * SqlCeProviderManifest.xml) and a command definition for each of EF's command trees, a SqlCeCommand holding the
 * SQL that SqlCeSqlGenerator writes for it.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Xml;

namespace System.Data.SqlServerCe
{
	internal sealed class SqlCeProviderServices : DbProviderServices
	{
		internal static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

		private const string ManifestToken = "3.5";

		protected override string GetDbProviderManifestToken(DbConnection connection)
		{
			return ManifestToken;
		}

		protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
		{
			return new SqlCeProviderManifest();
		}

		protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
		{
			SqlCeCommand command = new SqlCeCommand();
			List<SqlCeParameter> parameters;
			command.CommandText = SqlCeSqlGenerator.Generate(commandTree, out parameters);
			foreach (SqlCeParameter parameter in parameters)
			{
				command.Parameters.Add(parameter);
			}
			return CreateCommandDefinition(command);
		}
	}

	internal sealed class SqlCeProviderManifest : DbXmlEnabledProviderManifest
	{
		internal SqlCeProviderManifest()
			: base(XmlReader.Create(typeof(SqlCeProviderManifest).Assembly.GetManifestResourceStream("System.Data.SqlServerCe.SqlCeProviderManifest.xml")))
		{
		}

		public override TypeUsage GetEdmType(TypeUsage storeType)
		{
			return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType) storeType.EdmType).PrimitiveTypeKind));
		}

		public override TypeUsage GetStoreType(TypeUsage edmType)
		{
			// The first store type of the manifest with the same kind (nvarchar comes before ntext)
			PrimitiveTypeKind kind = ((PrimitiveType) edmType.EdmType).PrimitiveTypeKind;
			foreach (PrimitiveType storeType in GetStoreTypes())
			{
				if (storeType.PrimitiveTypeKind == kind)
				{
					return TypeUsage.CreateDefaultTypeUsage(storeType);
				}
			}
			throw new NotSupportedException("SQL Server Compact has no store type for " + kind + ".");
		}

		protected override XmlReader GetDbInformation(string informationType)
		{
			throw new ProviderIncompatibleException("SQL Server Compact does not provide " + informationType + ".");
		}
	}
}
