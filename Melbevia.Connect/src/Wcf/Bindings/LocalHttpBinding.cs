/*
 * A BasicHttpBinding preset with fixed timeouts, a larger message size limit, unlimited reader
 * quotas, and either plain HTTP or HTTPS, chosen by the static UseSsl flag. Every constructor
 * calls Initialize last, so these values replace whatever the base constructor set, including
 * values loaded from a named configuration entry. UseSsl is read only during construction, so it
 * must be set before a binding is created.
 */
using System;
using System.ServiceModel;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// The local http binding.
    /// </summary>
    public class LocalHttpBinding : BasicHttpBinding
    {
        /// <summary>
        /// The _use ssl.
        /// </summary>
        private static bool _useSsl = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalHttpBinding"/> class.
        /// </summary>
        public LocalHttpBinding()
        {
            // Applies the fixed settings and reads UseSsl at this moment.
            this.Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalHttpBinding"/> class.
        /// </summary>
        /// <param name="configName">
        /// The config name.
        /// </param>
        public LocalHttpBinding(string configName)
        {
            // The named localHttpBinding entry is applied first. Initialize then
            // overwrites the timeouts, size limit, quotas and security mode taken from that entry.
            this.ApplyConfiguration(configName);
            this.Initialize();
        }

        /// <summary>
        /// Gets or sets a value indicating whether UseSsl.
        /// </summary>
        public static bool UseSsl
        {
            get
            {
                return _useSsl;
            }

            set
            {
                // Shared by all instances and not synchronized. Bindings that already exist keep
                // the security mode chosen when they were constructed.
                _useSsl = value;
            }
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        private void Initialize()
        {
            // TimeSpan(0, 0, 15) is 15 seconds for opening and closing channels; sends and
            // receives get 30 seconds.
            this.OpenTimeout = new TimeSpan(0, 0, 15);
            this.CloseTimeout = new TimeSpan(0, 0, 15);
            this.SendTimeout = new TimeSpan(0, 0, 30);
            this.ReceiveTimeout = new TimeSpan(0, 0, 30);

            // 10485760 bytes, that is 10 × 1024 × 1024. Incoming messages larger than this fail.
            this.MaxReceivedMessageSize = 10485760;
            // Max lifts every reader quota, such as the limits on string and array lengths and on
            // nesting depth.
            this.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

            // False gives plain HTTP with no security. True switches to HTTPS, where the server is
            // authenticated by its certificate and clients present no credential.
            if (UseSsl == false)
            {
                this.Security.Mode = BasicHttpSecurityMode.None;
            }
            else
            {
                this.Security.Mode = BasicHttpSecurityMode.Transport;
                this.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            }
        }

        /// <summary>
        /// The apply configuration.
        /// </summary>
        /// <param name="configurationName">
        /// The configuration name.
        /// </param>
        /// <exception cref="ConfigurationErrorsException">
        /// </exception>
        private void ApplyConfiguration(string configurationName)
        {
            // Looks up the named entry under the localHttpBinding key of the bindings section.
            // Both casts throw InvalidCastException if that key holds a different type.
            BindingsSection bindingsSection = (BindingsSection)ConfigurationManager.GetSection("system.serviceModel/bindings");
            LocalHttpBindingCollectionElement bindingCollectionElement = (LocalHttpBindingCollectionElement)bindingsSection["localHttpBinding"];
            LocalHttpBindingElement element = bindingCollectionElement.Bindings[configurationName];
            // A missing name raises a ConfigurationErrorsException that names both the requested
            // entry and the collection.
            if (element == null)
            {
                throw new ConfigurationErrorsException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "There is no binding named {0} at {1}.", configurationName, bindingCollectionElement.BindingName));
            }

            // Hands this instance to the element, whose OnApplyConfiguration requires an exact
            // LocalHttpBinding.
            element.ApplyConfiguration(this);
        }
    }
}
