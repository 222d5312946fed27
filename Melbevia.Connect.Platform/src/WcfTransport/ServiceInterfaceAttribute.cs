/*
 * Attribute that carries WCF hosting settings for a service interface: names of binding, behavior
 * and identity configuration entries, a binding type, role flags such as callback, singleton,
 * broadcast and multicast, and local fail-over service details. Every setting is optional and
 * plain get/set over a field with a default. DefaultScheme derives the URI scheme by creating an
 * instance of BindingType and reading its Scheme.
 */
using System;
using System.ServiceModel.Channels;


namespace Melbevia.Platform.WcfTransport
{
	/// <summary>
	/// Applies only to interfaces, at most once per interface, and is not inherited.
	/// </summary>
	[AttributeUsage(AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class ServiceInterfaceAttribute : Attribute
    {
        public string ServiceBehaviorConfigName
        {
            get { return _serviceBehaviorConfigName; }
            set { _serviceBehaviorConfigName = value; }
        }

        public string EndpointBehaviorConfigName
        {
            get { return _endpointBehaviorConfigName; }
            set { _endpointBehaviorConfigName = value; }
        }

        public string EndpointIdentityConfigName
        {
            get { return _endpointIdentityConfigName; }
            set { _endpointIdentityConfigName = value; }
        }

        public Type BindingType
        {
            get { return _bindingType; }
            set { _bindingType = value; }
        }

        public string BindingConfigName
        {
            get { return _bindingConfigName; }
            set { _bindingConfigName = value; }
        }

        public bool IsCallback
        {
            get { return _isCallback; }
            set { _isCallback = value; }
        }

        public bool IsSingleton
        {
            get { return _isSingleton; }
            set { _isSingleton = value; }
        }

        public bool IsBroadcast
        {
            get { return _isBroadcast; }
            set { _isBroadcast = value; }
        }

        public bool IsMulticast
        {
            get { return _isMulticast; }
            set { _isMulticast = value; }
        }

        public bool RequireExplicitRegistration
        {
            get { return _requireExplicitRegistration; }
            set { _requireExplicitRegistration = value; }
        }

        public Type CallbackHandlerType
        {
            get { return _callbackHandlerType; }
            set { _callbackHandlerType = value; }
        }

        public Type LocalFailOverServiceType
        {
            get { return _localFailOverServiceType; }
            set { _localFailOverServiceType = value; }
        }

        public string LocalFailOverServiceTypeName
        {
            get { return _localFailOverServiceTypeName; }
            set { _localFailOverServiceTypeName = value; }
        }

        public bool ExposeMetadata
        {
            get { return _exposeMetadata; }
            set { _exposeMetadata = value; }
        }

        /// <summary>
        /// The configuration-name strings default to empty, and the Type properties default to
        /// null.
        /// </summary>
        private string _bindingConfigName = string.Empty;
        private string _serviceBehaviorConfigName = string.Empty;
        private string _endpointBehaviorConfigName = string.Empty;
        private string _endpointIdentityConfigName = string.Empty;
        private Type _bindingType = null;
        private bool _isCallback = false;
        private bool _isSingleton = false;
        private bool _isBroadcast = false;
        private bool _isMulticast = false;
        private bool _requireExplicitRegistration = false;
        private Type _callbackHandlerType = null;
        private Type _localFailOverServiceType = null;
        /// <summary>
        /// Unlike the other strings, this one defaults to null rather than empty.
        /// </summary>
        private string _localFailOverServiceTypeName = null;
        private bool _exposeMetadata = false;

        public string DefaultScheme
        {
            get
            {
                // "http" is returned when BindingType is unset, has no public parameterless
                // constructor, does not create a Binding, or throws while being created.
                string scheme = "http";
                try
                {
                    if (BindingType != null)
                    {
                        System.Reflection.ConstructorInfo cInfo = BindingType.GetConstructor(Type.EmptyTypes);

                        if (cInfo != null)
                        {
                            // A new binding instance is created on each read of DefaultScheme, for
                            // example UdpMulticastBinding yields "soap.udp".
                            Binding binding = cInfo.Invoke(new object[0]) as Binding;
                            if (binding != null)
                            {
                                scheme = binding.Scheme;
                            }
                        }
                    }
                }
                catch
                {
                }

                return scheme;
            }
        }
    }
}
