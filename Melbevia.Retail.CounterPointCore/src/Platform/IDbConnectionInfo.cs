namespace Melbevia.Retail.CounterPointCore.Platform
{
    /// <summary>
    /// Database connection information for a company
    /// </summary>
    public interface IDbConnectionInfo
    {
        string ApplicationName { get; set; }

        string ConnectionString { get; }

        string DatabaseName { get; }

        string DatabaseServer { get; }

        bool Initialized { get; set; }

        /// <summary>
        /// Updates the connection information
        /// </summary>
        /// <param name="companyAlias"></param>
        /// <param name="connectionString"></param>
        /// <param name="dbPassword"></param>
        void Update(string companyAlias, string connectionString, string dbPassword);
    }
}
