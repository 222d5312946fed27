namespace Melbevia.Platform.Configuration 
{
	public abstract class Configurator : IConfigurator
	{
        #region IConfigurator Members

        /// <summary>
        /// Configures the specified configurable.
        /// </summary>
        /// <param name="configurable">The configurable.</param>
        /// <exception cref="ConfigurationException">IConfigurable is null.</exception>
        public virtual void Configure(IConfigurable configurable)
        {
            if (configurable == null)
            {
                throw new ConfigurationException("IConfigurable is null.");
            }
        }

        #endregion
    }
}
