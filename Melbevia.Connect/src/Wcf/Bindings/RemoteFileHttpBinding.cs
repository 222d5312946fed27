/*
 * Builds a WCF channel stack of reliable session, binary encoding and either plain HTTP or HTTPS
 * transport, choosing between the two transports from a static flag shared by every instance. Both
 * constructors run Initialize, which sets the timeouts, builds only the transport element that
 * matches the current UseSsl value and configures an ordered reliable session.
 * CreateBindingElements and Scheme read UseSsl again each time they are called. UseSsl must
 * therefore be set before any instance is created and left unchanged afterwards, so that they
 * reach the transport element that was actually built.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.ServiceModel;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// Summary description for RemoteFileHttpBinding.
    /// </summary>
    public class RemoteFileHttpBinding : CustomBinding, IBindingRuntimePreferences
    {
        private ReliableSessionBindingElement reliableSessionBe;
        private BinaryMessageEncodingBindingElement encodingBe;
        private HttpTransportBindingElement transportBe;
        private HttpsTransportBindingElement httpsTransportBe;
        /// <summary>
        /// Static, so the value applies to every instance created afterwards in the application
        /// domain.
        /// </summary>
        private static bool _useSsl = false;

        public RemoteFileHttpBinding() : base()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs after the named remoteFileHttpBinding entry is applied, so its timeouts replace any set there;
        /// CreateBindingElements also builds its own collection from this class's fields rather
        /// than from the base's elements.
        /// </summary>
        public RemoteFileHttpBinding(string configName)
        {
            ApplyConfiguration(configName);
            Initialize();
        }

        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection bindingElements = new BindingElementCollection();

            // The order runs top to bottom: the reliable session sits above the encoder, and the
            // transport must come last.
            // Mono has no reliable session (its ReliableSessionBindingElement throws NotImplementedException).
            if (Type.GetType("Mono.Runtime") == null)
            {
                bindingElements.Add(this.reliableSessionBe);
            }
            bindingElements.Add(this.encodingBe);
            if (!RemoteFileHttpBinding.UseSsl)
            {
                bindingElements.Add(this.transportBe);
            }
            else
            {
                bindingElements.Add(this.httpsTransportBe);
            }

            return bindingElements;
        }

        public override string Scheme
        {
            get
            {
                // Returns http or https, the scheme of whichever transport element UseSsl selects.
                return ((RemoteFileHttpBinding.UseSsl) 
                    ? this.httpsTransportBe.Scheme 
                    : this.transportBe.Scheme);
            }
        }

        /// <summary>
        /// Use SSL (Secure Sockets Layer) protocol
        /// </summary>
        public static bool UseSsl
        {
            get { return _useSsl; }
            set { _useSsl = value; }
        }

        void Initialize()
        {
            // Opening and closing wait up to 30 seconds; sending and receiving wait up to 2
            // minutes.
            this.OpenTimeout = new TimeSpan(0, 0, 30);
            this.CloseTimeout = new TimeSpan(0, 0, 30);
            this.SendTimeout = new TimeSpan(0, 2, 0);
            this.ReceiveTimeout = new TimeSpan(0, 2, 0);

            this.encodingBe = new BinaryMessageEncodingBindingElement();

            if (!RemoteFileHttpBinding.UseSsl)
            {
                this.transportBe = new HttpTransportBindingElement();
                this.transportBe.TransferMode = TransferMode.Buffered;
                // Buffered mode holds each whole incoming message in memory, and this cap rejects
                // any message larger than 24,576 bytes (24 KB), so file data must travel in
                // messages below that size after encoding.
                this.transportBe.MaxReceivedMessageSize = 24576L;
                this.transportBe.AuthenticationScheme = System.Net.AuthenticationSchemes.Anonymous;

                // WeakWildcard lets the endpoint match any host name when no stronger match
                // exists.
                this.transportBe.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;
            }
            else
            {
                this.httpsTransportBe = new HttpsTransportBindingElement();
                this.httpsTransportBe.TransferMode = TransferMode.Buffered;
                this.httpsTransportBe.MaxReceivedMessageSize = 24576L;
                this.httpsTransportBe.AuthenticationScheme = System.Net.AuthenticationSchemes.Anonymous;
                this.httpsTransportBe.HostNameComparisonMode = HostNameComparisonMode.WeakWildcard;
            }

            this.reliableSessionBe = new ReliableSessionBindingElement();
            // The reliable session is faulted after 2 hours without traffic, and Ordered delivers
            // messages in the order they were sent.
            this.reliableSessionBe.InactivityTimeout = new TimeSpan(2, 0, 0);
            this.reliableSessionBe.Ordered = true;
        }

        public bool ReceiveSynchronously
        {
            // Always true, so WCF is told to receive on this binding synchronously.
            get { return true; }
        }

        private void ApplyConfiguration(string configurationName)
        {
            BindingsSection section = 
                (BindingsSection)ConfigurationManager.GetSection("system.serviceModel/bindings");
            RemoteFileHttpBindingCollectionElement collection =
                (RemoteFileHttpBindingCollectionElement)section["remoteFileHttpBinding"];
            // A null element means there is no binding of that name, and the error text then
            // reports the requested name together with the collection's BindingName.
            RemoteFileHttpBindingElement element = collection.Bindings[configurationName];
            if (element == null)
            {
                string error = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                             "There is no binding named {0} at {1}.", configurationName,
                                             collection.BindingName);
                throw new ConfigurationErrorsException(error);
            }
            else
            {
                element.ApplyConfiguration(this);
            }
        }
    }
}
