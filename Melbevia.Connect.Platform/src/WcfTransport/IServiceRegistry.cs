using System.ServiceModel.Description;
using System.Collections.Generic;

namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Provides information about service contracts and their endpoint binding types.
	/// </summary>
	public interface IServiceRegistry
	{
        /// <summary>
        /// Determines if a contract is supported in the registry.
        /// </summary>
        /// <param name="fullServiceName">A fully qualified name for a contract.</param>
        /// <returns></returns>
        bool IsServiceSupported(string fullServiceName);

        /// <summary>
        /// Provides a <see cref="SupportedService"/> for a service contract.
        /// </summary>
        /// <param name="fullServiceName">The fully qualified name of a contract.</param>
        /// <returns></returns>
        SupportedService GetSupportedService(string fullServiceName);

        /// <summary>
        /// Returns a collection of <see cref="SupportedService"/> objects that represent the supported
        /// contracts in the registry.
        /// </summary>
        /// <returns></returns>
        IList<SupportedService> GetSupportedServices();
    }
}
