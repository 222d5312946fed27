/*
 * Gives a WSHttpBinding that applies its own timeouts, message size cap and security mode on the
 * first build of its binding elements.
 */
namespace Melbevia.Platform.WcfTransport.Channels {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;


    /// <summary>
    /// Our take on the WSHttpBinding.
    /// </summary>
    /// <remarks>
    /// Configures timeouts etc. to match our defaults.
    /// </remarks>
  
    public class RadWsHttpBinding : WSHttpBinding {

        /// <summary>
        /// Set on first build, so settings changed afterwards are not overwritten.
        /// </summary>
        private bool _isConfigured = false;

        public override System.ServiceModel.Channels.BindingElementCollection CreateBindingElements() {

            if (!_isConfigured) {

                this._isConfigured = true;

                // use optimistic timeout values
                this.OpenTimeout = new TimeSpan(0, 0, 10);
                this.CloseTimeout = new TimeSpan(0, 0, 10);
                this.SendTimeout = new TimeSpan(0, 0, 10);
                // Days-first constructor: 24 days, not hours.
                this.ReceiveTimeout = new TimeSpan(24, 0, 0, 0);
                // 1,048,576 bytes (1 MiB).
                this.MaxReceivedMessageSize = (1024 * 1024);
                this.Security.Mode = SecurityMode.None;

            }

            // Built after the settings above so the elements pick them up.
            BindingElementCollection b = base.CreateBindingElements();

            return b;
        }
    }
}
