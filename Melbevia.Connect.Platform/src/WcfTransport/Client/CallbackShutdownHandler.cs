/*
 * Receives WCF input-session shutdown notices for a callback channel and, in both cases, marks the
 * activator's server as in doubt. A faulted channel is logged at Error level, and a normal end of
 * receiving at Debug level.
 */
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using Melbevia.Platform.Logging;

namespace Melbevia.Platform.WcfTransport.Client
{
    internal class CallbackShutdownHandler : IInputSessionShutdown
    {
        private IActivator _activator = null;
        protected ILogger _log = LoggingFactory.GetLogger();

        public CallbackShutdownHandler(IActivator activator)
        {
            _activator = activator;
        }

        public void ChannelFaulted(System.ServiceModel.IDuplexContextChannel channel)
        {
            _log.Error("Callback channel faulted: {0}", channel.SessionId);
            // Set on fault and on normal completion alike, so any loss of the callback session
            // flags the server.
            _activator.ServerIsInDoubt = true;
        }

        public void DoneReceiving(System.ServiceModel.IDuplexContextChannel channel)
        {
            _log.Debug("Callback channel done receiving: {0}", channel.SessionId);
            _activator.ServerIsInDoubt = true;
        }
    }
}
