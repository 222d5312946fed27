/*
 * Lets a LocalHttpBinding be declared and named in the WCF configuration file. The configuration
 * system uses BindingElementType to build the right binding, InitializeFrom copies a live
 * binding's standard settings into the element, and OnApplyConfiguration rejects anything that is
 * not exactly a LocalHttpBinding. Only the standard name and timeout attributes are recognised
 * because the base property collection is returned as is.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Configuration;
using System.ServiceModel.Configuration;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// The local http binding element.
    /// </summary>
    public class LocalHttpBindingElement : StandardBindingElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalHttpBindingElement"/> class.
        /// </summary>
        /// <param name="configurationName">
        /// The configuration name.
        /// </param>
        public LocalHttpBindingElement(string configurationName)
            : base(configurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalHttpBindingElement"/> class.  
        /// </summary>
        public LocalHttpBindingElement()
            : this(null)
        {
        }

        /// <summary>
        /// The binding element type.
        /// </summary>
        protected override Type BindingElementType
        {
            get
            {
                // Points the configuration system at LocalHttpBinding as the binding this element
                // describes.
                return typeof(LocalHttpBinding);
            }
        }

        /// <summary>
        /// The properties.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // Returned unchanged, so configuration entries are limited to the standard binding
                // attributes.
                ConfigurationPropertyCollection properties = base.Properties;

                return properties;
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
            // into the element.
            base.InitializeFrom(binding);
            LocalHttpBinding file = (LocalHttpBinding)binding;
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
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            // Exact type comparison, so subclasses of LocalHttpBinding are refused with an
            // ArgumentException that names both types.
            if (binding.GetType() != typeof(LocalHttpBinding))
            {
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Invalid type for binding. Expected type: {0}. Type passed in: {1}.",
                    typeof(LocalHttpBinding).AssemblyQualifiedName, binding.GetType().AssemblyQualifiedName));
            }

            LocalHttpBinding file = (LocalHttpBinding)binding;
        }
    }
}
