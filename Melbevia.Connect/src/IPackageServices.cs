using System;
using System.Collections.Generic;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
    /// <summary>
    /// Local contract for all the Package related operations and queries
    /// </summary>
    [ServiceInterface(BindingType = typeof(LocalHttpBinding), ServiceBehaviorConfigName = "LocalServiceBehavior", ExposeMetadata = true)]
    [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Local")]
    public interface IPackageServices
    {
      /// <summary>
      /// Dispatch package to all of the protocol providers and all of the destinations that are 
      /// associated with the given package's package type
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <returns>True if the package was queued for dispatch, false otherwise</returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchPackage(Package package);

      /// <summary>
      /// Dispatch the package to the given destination
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <param name="destinationName">Destination that the package is ment to be sent to</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchPackageSingleDestination(Package package, String destinationName);

      /// <summary>
      /// Dispatch the package to all of the configured destinations regardless of package type
      /// destination associations
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchPackageAllDestinations(Package package);

      /// <summary>
      /// Dispatch package to all of the destinations associated with the given 
      /// destination group
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <param name="destGroupName">Destination group name</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchPackageDestinationGroup(Package package, String destGroupName);

      /// <summary>
      /// Dispatch the package to the given document pickup destination. Currently this is only valid for Filesystem dispatching
      /// since the document will be sent to a temp location that will only be relevant for the file system protocol provider.
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <param name="destinationName">Destination that the package to be placed for pickup by</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchFileForPickupSingleDestination(Package package, String destinationName);

      /// <summary>
      /// Dispatch the package to all of the configured destinations regardless of package type
      /// destination associations (for pick-up scenarios)
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchFileForPickupAllDestinations(Package package);

      /// <summary>
      /// Dispatch the package to all the destinations in the given destination group (for pickup scenarios)
      /// </summary>
      /// <param name="package">Package to be dispatched</param>
      /// <param name="destGroupName">Destination group (associated with that particular package type) Name</param>
      /// <returns>
      /// True if the package was queued for dispatch, false otherwise
      /// </returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Boolean DispatchFileForPickupDestinationGroup(Package package, String destGroupName);

      /// <summary>
      /// Acknowledges an inbound package's receipt
      /// <remarks>
      /// Inbound package receipt just inserts a row into database with status of Received. The
      /// package is not possessed by the product (through your providers), as such, you do not
      /// have to acknowledge successful remote receipt. If a package is not acknowledged within
      /// 24 hours, it will automatically be cleaned up off the document server.
      /// </remarks>
      /// </summary>
      /// <param name="packageId">Id of the inbound package to be acknowledged</param>
      /// <param name="status">For future use.</param>
      /// <param name="message">For future use.</param>
      /// <returns>True if the package is acknowledged, false otherwise</returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      Guid AcknowledgeInboundPackage(Guid packageId, PackageStatusType status, String message);

      /// <summary>
      /// Obtains the inbound packges that are received by the specified provider,
      /// but has not yet been acknowledged by your product. Only packages with the specified provider 
      /// file path will be retrieved. Acknowledged will have status PackageStatusType.Accepted, unacknowledged
      /// PackageStatusType.Received.
      /// </summary>
      /// <param name="payloadPath">File system path</param>
      /// <returns>Inbound Package List</returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      IList<Package> GetInboundPackagesByPayloadPath(String payloadPath);

      /// <summary>
      /// Gets the information on given package's status and history regarding that package's delivery
      /// </summary>
      /// <param name="request">Collection of queries</param>
      /// <returns>Package info and status data</returns>
      [OperationContract]
      [FaultContract(typeof(Exception))]
      IList<PackageInfo> GetPackageInfo(PackageInfoRequest request);
    }
}
