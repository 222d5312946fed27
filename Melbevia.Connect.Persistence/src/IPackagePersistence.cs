using System;
using System.Collections.Generic;

namespace Melbevia.Connect.Persistence
{
    public interface IPackagePersistence
    {
        // Queue a package for dispatching to every destination that is valid for the package type
        bool DispatchPackage(
            IPersistenceContext context,
            Package package);

        // Queue a package for dispatching to one specific destination
        bool DispatchPackage(
            IPersistenceContext context,
            Package package,
            string destinationName);

        // Queue a package for dispatching to a destination group. The destination must also be valid for the 
        // package type
        bool DispatchPackage(
            IPersistenceContext context,
            Package package,
            PackageDestinationGroup packageDestGroup);

        // Queue a package for dispatching to all defined destinations. The dispatch routine will validate
        // that the package type is valid for each destination
        bool DispatchPackageAll(IPersistenceContext context, Package package);

        // Receives a package package into the receiver and returns...
        //      success - a Guid representing the ID of the package
        //      failure - Guid.Empty or NULL
        Guid ReceivePackage(
            IPersistenceContext context,
            Package package);


        // Updates the status of the specified package
        void UpdatePackageOutboundStatus(
            IPersistenceContext context,
            Guid packageId,
            int destinationId,
            PackageStatusType status,
            string MessageText);


        // Updates the status of the specified package
        void UpdatePackageOutboundStatus(
            IPersistenceContext context,
            Guid packageId,
            int destinationId,
            PackageStatusType status,
            string MessageText,
            Guid receiptId);
        
        // Gets status of the specified package
        PackageStatus GetPackageOutboundStatus(
            IPersistenceContext context,
            Guid PkgId,
            int destinationId );
        
        // Gets a list of outbound packages with a specific status going to a specific destination
        List<Package> GetOutboundPackages(
            IPersistenceContext context,
            PackageStatusType status,
            int destinationId);

        // Gets the next outbound package with a specifiec status going to a specific destination
        Package GetNextOutboundPackage(
            IPersistenceContext context,
            PackageStatusType status,
            string destinationName,
            PayloadType payloadType);

        // Gets the next outbound package with a specifiec status going to a specific destination
        // and a specific partition
        Package GetNextOutboundPackage(
            IPersistenceContext context,
            PackageStatusType status,
            string destinationName,
            PayloadType payloadType,
            string partition);
        
        // Gets the specified inbound package
        Package GetPackageInbound(
            IPersistenceContext context,
            Guid packageId);

        // Gets a list of inbound retry packages  
        List<Package> GetInboundRetryPackages(
            IPersistenceContext context);

        // Gets a list of inbound packages by payload path
        List<Package> GetInboundPackagesByPayloadPath(
            IPersistenceContext context,
            string payloadPath);

        // Updates the inbound status of a package after the processing is complete
        bool UpdatePackageInbound(
            IPersistenceContext context,
            Package package,
            string message);

        // Updates the retry status of the specified package
        bool UpdatePackageInboundRetryStatus(
            IPersistenceContext context,
            Guid packageId,
            int retryCount);

        // Gets the outbound package status history
        List<PackageStatusHistory> GetPackageOutboundStatusHistory(
            IPersistenceContext context,
            Guid PkgId);

        // Gets the outbound package status hostory for a specified destination
        List<PackageStatusHistory> GetPackageOutboundStatusHistoryForDestination(
            IPersistenceContext context,
            Guid PkgId,
            int DestinationId);


        // Gets the unprocessed package status history
        List<PackageStatusHistory> GetPackageInboundStatusHistory(
            IPersistenceContext context,
            Guid PkgId);

        // Deletes processed inbound packages
        bool PurgeInboundPackages(
            IPersistenceContext context,
            int purgeThreshold,
            bool nonComplete);

        // Deletes processed outbound packages
        bool PurgeOutboundPackages(
            IPersistenceContext context,
            int purgeThreshold,
            bool nonComplete );

        // Deletes processed outbound files
        int PurgeOutboundFiles(
            IPersistenceContext context,
            string outboundFileLocation);

        // Gets a list of packages matching supplied criteria
        IList<PackageInfo> GetPackageInfo(
            IPersistenceContext context,
            PackageInfoRequest request);
    }
}
