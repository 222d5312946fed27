/*
 * Disposable handler told of package status changes, returning a Boolean result.
 */
using System;

namespace Melbevia.Connect
{
  public interface INotificationProvider : IDisposable
  {
    Boolean OnPackageStatusChange(StatusNotificationRequest request);
  }
}
