/*
 * Provides a WSHttpBinding that always applies fixed timeouts, a 10 MB message cap and unlimited
 * reader quotas. It chooses HTTPS transport security or no security from a process-wide static
 * flag. Both constructors run Initialize, so UseSsl must be set before a binding is constructed to
 * take effect. A private helper can also look up a named element in the remoteWSHttpBinding
 * configuration section and apply it to the instance.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Xml;
using System.ServiceModel;

namespace Melbevia.Connect.Wcf.Bindings
{
    public class RemoteWSHttpBinding : WSHttpBinding
    {
        /// <summary>
        /// This flag is static and shared by every instance, and it is read only inside Initialize,
        /// so changing it affects only bindings built afterwards.
        /// </summary>
        private static bool _useSsl = false;

        public RemoteWSHttpBinding()
            : base()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs after the named remoteWSHttpBinding entry is applied. Its fixed
        /// timeouts, size limit, quotas and security mode therefore replace whatever that
        /// configuration set.
        /// </summary>
        public RemoteWSHttpBinding(string configName)
        {
            ApplyConfiguration(configName);
            Initialize();
        }

        /// <summary>
        /// Mono's transaction flow channel leaves an open transaction as the calling thread's ambient transaction,
        /// which the database connections opened later on that thread would join; this binding flows none, so on
        /// Mono the element is left out.
        /// </summary>
        public override System.ServiceModel.Channels.BindingElementCollection CreateBindingElements()
        {
            System.ServiceModel.Channels.BindingElementCollection elements = base.CreateBindingElements();
            if (Type.GetType("Mono.Runtime") != null)
            {
                elements.Remove<System.ServiceModel.Channels.TransactionFlowBindingElement>();
            }
            return elements;
        }

        public static bool UseSsl
        {
            get { return RemoteWSHttpBinding._useSsl; }
            set
            {
                RemoteWSHttpBinding._useSsl = value;
            }
        }        

        private void Initialize()
        {
            // Set default behaviors for the RemoteHttpBinding.

            this.OpenTimeout = new TimeSpan(0, 0, 30);
            this.CloseTimeout = new TimeSpan(0, 0, 30);
            // The timeouts are 2 minutes to send and 5 minutes to receive, against 30 seconds each
            // to open and close.
            this.SendTimeout = new TimeSpan(0, 2, 0);
            this.ReceiveTimeout = new TimeSpan(0, 5, 0);
            // The value is 10 * 1024 * 1024 = 10,485,760 bytes; larger incoming messages are
            // rejected.
            this.MaxReceivedMessageSize = 10 * 1024 * 1024; // 10 MB
            this.Security.Mode = SecurityMode.None;
            // Max lifts the XML reader limits on depth, string length, array length and similar
            // quotas.
            this.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;

            if (!RemoteWSHttpBinding.UseSsl)
            {
                this.Security.Mode = SecurityMode.None;
            }
            else
            {
                this.Security.Mode = SecurityMode.Transport;
                // Transport mode encrypts over HTTPS but asks no credential of the client.
                this.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.None;
            }
        }

        /// <summary>
        /// The section entry is cast to RemoteWSHttpBindingCollectionElement, so the extension must
        /// be registered under the name remoteWSHttpBinding. An unknown configuration name raises
        /// ConfigurationErrorsException naming both the binding and the collection.
        /// </summary>
        private void ApplyConfiguration(string configurationName)
        {
            // Locate the binding section in the configuration file.
            System.ServiceModel.Configuration.BindingsSection section =
                    (System.ServiceModel.Configuration.BindingsSection)
                    ConfigurationManager.GetSection("system.serviceModel/bindings");

            RemoteWSHttpBindingCollectionElement collection =
                (RemoteWSHttpBindingCollectionElement)section["remoteWSHttpBinding"];

            // If the binding name does not exist in the configuration file,
            // inform the client.
            if (!(null == collection.Bindings[configurationName]))
            {
                RemoteWSHttpBindingElement element =
                    collection.Bindings[configurationName];

                // Apply the settings to the binding.
                element.ApplyConfiguration(this);
            }
            else
            {
                // Throw an exception that contains an informative 
                // message indicating that the configuration name does not 
                // exist in the configuration file.
                throw new ConfigurationErrorsException(
                        String.Format(
                            CultureInfo.CurrentCulture,
                            "There is no binding named {0} at {1}.",
                            configurationName,
                            collection.BindingName));
            }
        }
    }
}
