using System;
using System.Collections.Generic;

namespace Melbevia.Connect.Persistence
{
    public interface IConfigurationPersistence
    {
        //--------------------------------------------------------------------
        // Package Types
        //--------------------------------------------------------------------
        // Add a package type
        int AddPackageType(IPersistenceContext context, PackageType packageType);

        // Update a package type
        bool UpdatePackageType(IPersistenceContext context, PackageType packageType);

        // Get a package type
        PackageType GetPackageType(IPersistenceContext context, int packageTypeId);

        // Get a package type by package type name
        PackageType GetPackageType(IPersistenceContext context, string packageTypeName);

        // Get list of all package types
        List<PackageType> GetPackageTypes(IPersistenceContext context);

        // Delete a package type
        bool DeletePackageType(IPersistenceContext context, int packageTypeId);

        //--------------------------------------------------------------------
        // Package Type Destinations
        //--------------------------------------------------------------------
        List<PackageTypeDestination> GetPackageTypeDestinations(IPersistenceContext context, int nPkgTypeId);

        //--------------------------------------------------------------------
        // Package Destinations
        //--------------------------------------------------------------------
        // Add a package destination
        int AddPackageDestination(IPersistenceContext context, PackageDestination packageDest);

        // Update a package destination
        bool UpdatePackageDestination(IPersistenceContext context, PackageDestination packageDest);

        // Delete a package destination
        bool DeletePackageDestination(IPersistenceContext context, int id);

        // Get a package destination by name
        PackageDestination GetPackageDestinationByName(IPersistenceContext context, string destName);

        // Get a package destination by id
        PackageDestination GetPackageDestinationById(IPersistenceContext context, int destId);

        // Get a list of all package destinations
        List<PackageDestination> GetPackageDestinations(IPersistenceContext context);

        // Update timestamp of a package destination
        bool UpdatePackageDestinationTimestamp(IPersistenceContext context, int destId);

        //--------------------------------------------------------------------
        // Package Destination groups
        //--------------------------------------------------------------------
        // Add a package destination group
        int AddPackageDestinationGroup(IPersistenceContext context, PackageDestinationGroup destGroup);

        // Update a package destination group
        bool UpdatePackageDestinationGroup(IPersistenceContext context, PackageDestinationGroup destGroup);

        // Get a package destination group
        PackageDestinationGroup GetPackageDestinationGroup(IPersistenceContext context, int destinationGroupId);

        // Get a package destination group by its name
        PackageDestinationGroup GetPackageDestinationGroup(IPersistenceContext context, string destinationGroupName);

        // Gets a list of all package destination groups
        List<PackageDestinationGroup> GetPackageDestinationGroups(IPersistenceContext context);

        // Delete a package destination group
        bool DeletePackageDestinationGroup(IPersistenceContext context, int destGroupId);
        
        //--------------------------------------------------------------------
        // Protocol Providers
        //--------------------------------------------------------------------
        // Get protocol provider
        ProtocolProvider GetProtocolProvider(IPersistenceContext context, int protocolTypeId);

        // Get a list of protocol providers
        List<ProtocolProvider> GetProtocolProviders(IPersistenceContext context);

        // Add a protocol provider
        int AddProtocolProvider(IPersistenceContext context, ProtocolProvider protocolProvider);

        // Update a protocol provider
        bool UpdateProtocolProvider(IPersistenceContext context, ProtocolProvider protocolProvider);

        // delete a protocol provider
        bool DeleteProtocolProvider(IPersistenceContext context, int protocolTypeId);
        
        //--------------------------------------------------------------------
        // Sender
        //--------------------------------------------------------------------
        // Gets the sender information
        Sender GetSender(IPersistenceContext context);
        // Updates the sender information
        void UpdateSender(IPersistenceContext context, Sender sender);

        //--------------------------------------------------------------------
        // Configuration Options
        //--------------------------------------------------------------------
        // Get the local options
        LocalConfigurationOptions GetLocalOptions(IPersistenceContext context);
        // Update the local options
        void UpdateLocalOptions(IPersistenceContext context, LocalConfigurationOptions options);

        // Needed for testing purposes. Creates some base configuration data that is needed before anything can be
        // sent through the system
        void PopulateDefaultConfigurationData(
            IPersistenceContext context);
    }
}
