/*
 * Lets a RemoteWSHttpBinding be declared and named in the WCF configuration file. The
 * configuration system reads BindingElementType to learn which binding this element describes.
 * InitializeFrom copies a live binding's standard settings into the element, and
 * OnApplyConfiguration checks that the target is exactly a RemoteWSHttpBinding. No custom
 * attributes are added, so only the standard ones, such as name and the four timeouts, are read
 * from configuration.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// The remote ws http binding element.
    /// </summary>
    public class RemoteWSHttpBindingElement : StandardBindingElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteWSHttpBindingElement"/> class.
        /// </summary>
        /// <param name="configurationName">
        /// The configuration name.
        /// </param>
        public RemoteWSHttpBindingElement(string configurationName)
            : base(configurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteWSHttpBindingElement"/> class. 
        /// The remote ws http binding element.
        /// </summary>
        public RemoteWSHttpBindingElement()
            : this(null)
        {
        }

        /// <summary>
        /// Type binding element.
        /// </summary>
        protected override Type BindingElementType
        {
            get
            {
                // Names the binding class that this configuration element creates and configures.
                return typeof(RemoteWSHttpBinding);
            }
        }

        /// <summary>
        /// The properties.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // Returned unchanged from the base, so a configuration entry accepts no attributes
                // beyond the standard ones.
                return base.Properties;
            }
        }

        /// <summary>
        /// The initialize from.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        protected override void InitializeFrom(Binding binding)
        {
            // The base copies the binding's name and its open, close, send and receive timeouts
            // into this element.
            base.InitializeFrom(binding);
            RemoteWSHttpBinding ws = (RemoteWSHttpBinding)binding;
        }

        /// <summary>
        /// The on apply configuration.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// <exception cref="ArgumentException">
        /// </exception>
        protected override void OnApplyConfiguration(Binding binding)
        {
            // Called by the base ApplyConfiguration after it has copied the timeouts onto the
            // binding, so this method can only add checks on top of them.
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            // Compares exact runtime types, so a subclass of RemoteWSHttpBinding is rejected as
            // well. The message gives both assembly-qualified names.
            if (binding.GetType() != typeof(RemoteWSHttpBinding))
            {
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Invalid type for binding. Expected type: {0}. Type passed in: {1}.", 
                    typeof(RemoteWSHttpBinding).AssemblyQualifiedName, binding.GetType().AssemblyQualifiedName));
            }

            RemoteWSHttpBinding ws = (RemoteWSHttpBinding)binding;
        }
    }
}
