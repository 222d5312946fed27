/*
 * Contract for dispatching packages and reporting their processing outcome by package id.
 */
using System;

namespace Melbevia.Retail.IntegrationAgent
{
    public interface IAgentServices
    {
        bool DispatchPackage(Melbevia.Connect.Package package);

        bool SetPackageProcessingStatus(Guid packageId, bool processedSuccessfully, string message);
    }
}
