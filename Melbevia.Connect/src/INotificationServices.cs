/*
 * Contract for status change broadcasts over a UDP notification binding. Calls are one-way and
 * sessions are not allowed, so each notification stands alone and the sender gets no reply.
 */
using System.ServiceModel;
using Melbevia.Platform.WcfTransport;
using Melbevia.Connect.Wcf.Bindings;

namespace Melbevia.Connect
{
  [ServiceContract(Namespace = "http://Melbevia.Connect.Services.Local", SessionMode = SessionMode.NotAllowed)]
  [ServiceInterface(BindingType = typeof(NotificationUdpBinding), IsBroadcast = true, ExposeMetadata = true)]
  public interface INotificationServices
  {
    [OperationContract(IsOneWay = true)]
    void PackageStatusChanged(PackageStatusEventArgs args);
  }
}
