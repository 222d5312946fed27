/*
 * Lets a RemoteFileHttpBinding be declared and named in the WCF configuration file. It reports the
 * binding type it configures, copies a live binding's standard settings into itself through
 * InitializeFrom, and checks in OnApplyConfiguration that the target is exactly a
 * RemoteFileHttpBinding before configuration is applied. Because the property collection is the
 * base one, an entry can set only the standard name and timeout attributes. The internal class at
 * the end has no members.
 */
using System;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.ServiceModel.Channels;

namespace Melbevia.Connect.Wcf.Bindings
{
    /// <summary>
    /// The remote file http binding element.
    /// </summary>
    public class RemoteFileHttpBindingElement : StandardBindingElement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteFileHttpBindingElement"/> class.
        /// </summary>
        /// <param name="configurationName">
        /// The configuration name.
        /// </param>
        public RemoteFileHttpBindingElement(string configurationName)
            : base(configurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteFileHttpBindingElement"/> class. 
        /// The remote file http binding element.
        /// </summary>
        public RemoteFileHttpBindingElement()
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
                // Tells the configuration system which binding type this element creates and
                // configures.
                return typeof(RemoteFileHttpBinding);
            }
        }

        /// <summary>
        /// The properties.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                // No properties are added to the base collection, so any attribute other than the
                // standard name and timeouts makes the configuration entry invalid.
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
            // The base copies the name and the four timeouts of the given binding into this
            // element.
            base.InitializeFrom(binding);
            RemoteFileHttpBinding file = (RemoteFileHttpBinding)binding;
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
            // Runs after the base ApplyConfiguration has set the timeouts. A null binding raises
            // ArgumentNullException here.
            if (binding == null)
            {
                throw new ArgumentNullException("binding");
            }

            // An exact type match is required, so even a subclass of RemoteFileHttpBinding raises
            // ArgumentException. The message lists the expected and actual assembly-qualified type
            // names.
            if (binding.GetType() != typeof(RemoteFileHttpBinding))
            {
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.CurrentCulture, "Invalid type for binding. Expected type: {0}. Type passed in: {1}.", 
                    typeof(RemoteFileHttpBinding).AssemblyQualifiedName, binding.GetType().AssemblyQualifiedName));
            }

            RemoteFileHttpBinding file = (RemoteFileHttpBinding)binding;
        }
    }

    /// <summary>
    /// The remote file http configuration strings.
    /// </summary>
    internal class RemoteFileHttpConfigurationStrings
    {
    }
}
