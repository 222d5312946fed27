using System;
using System.Collections.Generic;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
  /// <summary>
  /// Contract for the Configuration service that is specifically to handle Melbevia Connect configuration
  /// and it can be only accessed from the same local machine.
  /// </summary>
  [ServiceInterface(BindingType = typeof(LocalHttpBinding), ServiceBehaviorConfigName = "LocalServiceBehavior", ExposeMetadata = true)]
  [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Local")]
  public interface IConfigurationServices
  {
    /// <summary>
    /// Adds or updates the protocol provider for Melbevia platform to be able to use
    /// for outbound messages
    /// </summary>
    /// <param name="protocolProvider">Valid information for the desired protocol plugin 
    /// to perform outbound operations</param>
    /// <returns>The Protocol Type ID of the entry that is added. If the destination Id passed 
    /// has an Id that is already in use by an existing entry, this method returns 
    /// the given Id</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Int32 UpdateProtocolProvider(ProtocolProvider protocolProvider);

    /// <summary>
    /// Returns the protocol provider information of the given Id
    /// </summary>
    /// <param name="protocolTypeId">Protocol type ID of the desired protocol provider</param>
    /// <returns>Protocol provider configuration if the given Protocol Type Id exists within the system, null if not</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    ProtocolProvider GetProtocolProvider(Int32 protocolTypeId);

    /// <summary>
    /// Returns all of the installed protocol types (providers) that are installed on the system
    /// </summary>
    /// <returns>Collection of protocol providers</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    IList<ProtocolProvider> GetProtocolProviders();

    /// <summary>
    /// Deletes the given protocol configuration from the Melbevia Connect database.
    /// </summary>
    /// <param name="protocolTypeId">Protocol type Id of the desired protocol provider</param>
    /// <returns>True if successful, false otherwise</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean DeleteProtocolProvider(Int32 protocolTypeId);

    /// <summary>
    /// Returns the sender configuration.
    /// </summary>
    /// <returns>Sender configuration</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Sender GetSender();

    /// <summary>
    /// Updates the sender congiguration
    /// </summary>
    /// <param name="sender">sender configuration to be updated</param>
    /// <returns>true if the configuration is updated</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean UpdateSender(Sender sender);

    /// <summary>
    /// Adds or updates a package destination within Melbevia Connect. If 0 is given for the destinationId
    /// argument, then the destination is added to the system, otherwise a new entry is created
    /// with the given Id.
    /// </summary>
    /// <param name="packageDest">Valid Package Destination parameters to create or update a package destination</param>
    /// <returns>The destination Id of the destination object that is updated in the system. If the destination Id passes 
    /// has an Id that is already in use by an existing entry, this method returns the given Id</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Int32 UpdatePackageDestination(PackageDestination packageDest);

    /// <summary>
    /// Returns the package destination information associated with the given ID
    /// </summary>
    /// <param name="destinationId">Destination ID of the desired destination</param>
    /// <returns>Package destination object if the given destination Id exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageDestination GetPackageDestination(Int32 destinationId);

    /// <summary>
    /// Returns the package destination information associated with the given name
    /// </summary>
    /// <param name="name">Name of the desired destination</param>
    /// <returns>Package destination object if the given name exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageDestination GetPackageDestinationByName(string name);

    /// <summary>
    /// Returns a list of available/defined package destinations within the Melbevia Connect system
    /// </summary>
    /// <returns>List of package destinations</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    List<PackageDestination> GetPackageDestinations();

    /// <summary>
    /// Deletes the destination associated with the given destination Id, and all the destination type associations
    /// </summary>
    /// <param name="destinationId">Destination Id of the desired destination</param>
    /// <returns>Boolean indicating if the delete was successful</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean DeletePackageDestination(Int32 destinationId);

    /// <summary>
    /// Adds or updates a package destination Group within Melbevia Connect. If 0 is given for the destinationGrpId
    /// property, then the destinationGroup is added to the system, otherwise a new entry is created
    /// with the given Id.
    /// </summary>
    /// <param name="destGroup">Valid Package destinationGroup to create or update a package destinationGroup</param>
    /// <returns>The destinationGroup Id of the destinationGroup object that is updated in the system. If the destinationGroup Id passes 
    /// has an Id that is already in use by an existing entry, this method returns the given Id</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Int32 UpdatePackageDestinationGroup(PackageDestinationGroup destGroup);

    /// <summary>
    /// Returns the package destination group information associated with the given ID
    /// </summary>
    /// <param name="destinationGrpId">Destination group ID of the desired destination group</param>
    /// <returns>Package destination group object if the given destination group Id exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageDestinationGroup GetPackageDestinationGroup(Int32 destinationGrpId);

    /// <summary>
    /// Returns the package destination group information associated with the given name
    /// </summary>
    /// <param name="destinationGrpName">Name of the desired destination group</param>
    /// <returns>Package destination group object if the given name exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageDestinationGroup GetPackageDestinationGroupByName(string destinationGrpName);

    /// <summary>
    /// Returns a list of defined package destination groups within the Melbevia Connect system
    /// </summary>
    /// <returns>List of package destination groups</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    List<PackageDestinationGroup> GetPackageDestinationGroups();

    /// <summary>
    /// Deletes the destination group assoicated with the given destination group Id, and all the destination type associations
    /// </summary>
    /// <param name="destinationGrpId">Destination Id of the desired destination group</param>
    /// <returns>
    /// Boolean indicating if the delete was successful
    /// </returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean DeletePackageDestinationGroup(Int32 destinationGrpId);

    /// <summary>
    /// Adds or updates a package type within Melbevia Connect. If 0 is given for the packageTypeId argument, 
    /// then the package type is added to the system, otherwise a new entry is created
    /// with the given Id.
    /// </summary>
    /// <param name="packageType">Valid Package type object with configated properties</param>
    /// <returns>The package type Id of the package type configuration object that is updated in the system. If the given package 
    /// type Id has an Id that is already in use by an existing entry, this method returns the given Id</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Int32 UpdatePackageType(PackageType packageType);

    /// <summary>
    /// Returns the package type configuration associated with the given Id
    /// </summary>
    /// <param name="packageTypeId">Package type Id</param>
    /// <returns>Package type configuration object if the given package type Id exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageType GetPackageType(Int32 packageTypeId);

    /// <summary>
    /// Returns the package type configuration associated with the given name
    /// </summary>
    /// <param name="packageTypeName">Unique (across the setup) package type name</param>
    /// <returns>Package type configuration object if the given package type name exists, otherwise null</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    PackageType GetPackageTypeByName(String packageTypeName);

    /// <summary>
    /// Returns all of the package types defined within Melbevia Connect system
    /// </summary>
    /// <returns>Package Type collection</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    IList<PackageType> GetPackageTypes();

    /// <summary>
    /// Deletes the package type definition and all of its dependencies
    /// </summary>
    /// <param name="packageTypeId">Package type Id for the desired package type</param>
    /// <returns>
    /// Boolean indicating if the delete was successful
    /// </returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean DeletePackageType(Int32 packageTypeId);
  }
}
