/*
 * Part of the SQL Server Compact stand-in's Entity Framework provider, for this machine's Mono: Debian's build of
 * Mono 6.8 (+dfsg) ships System.Data.Entity without its embedded resources, among them the XSDs that it reads to
 * validate a model's metadata (CSDL, SSDL, MSL, provider manifest): it gets no stream and fails before it reads
 * any metadata. When System.Data.Entity asks for one of those resources, this assembly answers with its own
 * resource of that name, an empty schema (EntityFrameworkSchema.xsd), so the metadata is read unvalidated.
 */
using System.Reflection;

namespace System.Data.SqlServerCe
{
	internal static class EntityFrameworkSchemas
	{
		// AppDomain.ResourceResolve (SqlCeProviderFactory subscribes it)
		internal static Assembly Resolve(object sender, ResolveEventArgs args)
		{
			Assembly self = typeof(EntityFrameworkSchemas).Assembly;
			return args.RequestingAssembly != null && args.RequestingAssembly.GetName().Name == "System.Data.Entity" &&
				self.GetManifestResourceInfo(args.Name) != null ? self : null;
		}
	}
}
