/*
 * Local HTTP contract for asking configured destinations for their status, either every
 * destination of every sender or one destination by name. Both calls report only whether the
 * request went out and fault with Exception on error. Both use the local service behaviour
 * configuration and namespace shared by the other local contracts.
 */
using System;
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
 [ServiceInterface(BindingType = typeof(LocalHttpBinding), ServiceBehaviorConfigName = "LocalServiceBehavior", ExposeMetadata = true)]
  [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Local")]
  public interface IOperationServices
  {
    /// <summary>
    /// Sends a broadlcast status request to all of the senders configured to all of their destinations.
    /// </summary>
    /// <returns>True if the request is broadcasted successfully, false otherwise</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean ContactAllDestinations();

    /// <summary>
    /// Sends a status request to the given document desintation
    /// </summary>
    /// <param name="destinationName">nm of the document destination to query the status of</param>
    /// <returns>True if the request is broadcasted successfully, false otherwise</returns>
    [OperationContract]
    [FaultContract(typeof(Exception))]
    Boolean ContactDestination(string destinationName);
  }
}
