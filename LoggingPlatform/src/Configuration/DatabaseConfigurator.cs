using System.Data;

namespace Melbevia.Platform.Configuration 
{
    /// <summary>
    /// Configurator that expects config information to be passed in as a DataSet - e.g. gathered from an XML database column
    /// </summary>
	public abstract class DatabaseConfigurator : Configurator
	{
        /// <summary>
        /// The data set
        /// </summary>
        protected DataSet DataSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseConfigurator"/> class.
        /// </summary>
        /// <param name="dataset">The dataset.</param>
        public DatabaseConfigurator(DataSet dataset)
		{
            this.DataSet = dataset;
		}
	}
}
