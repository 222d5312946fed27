/*
 * Exposes two database connection strings, one for ADO.NET and one for Entity Framework.
 */
namespace Melbevia.Retail.IntegrationAgent
{
	public interface IDatabaseManager
    {
	    string AdoConnectionString { get; }
	    string EntityFrameworkConnectionString { get; }
    }
}
