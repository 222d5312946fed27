/*
 * Keeps one process-wide mapping from an interface type to a concrete class resolved from its type
 * name, and builds new instances of that class on demand. Callers reach the shared object through
 * Instance and call RegisterProvider to resolve a name and store or replace the mapping. Either
 * CreateProvider overload then looks up the mapping and invokes the class's public parameterless
 * constructor. An unmapped interface, or a class without such a constructor, yields null rather
 * than an error. ClearSingleton discards the shared object together with all its mappings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Melbevia.Platform.Logging;

namespace Melbevia.Connect
{
    public class ProviderFactory
    {
        /// <summary>
        /// Created on first access to Instance and reset by ClearSingleton.
        /// </summary>
        private static ProviderFactory _instance;
        private ILogger _logger;
        /// <summary>
        /// Keyed by the exact interface type, so a mapping for one interface never answers a
        /// request for a derived or base interface.
        /// </summary>
        private Dictionary<Type, Type> _interfaceMap = new Dictionary<Type, Type>();

        private ProviderFactory()
        {
        }

        /// <summary>
        /// Singleton instance of the ProviderFactory.
        /// </summary>
        public static ProviderFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProviderFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Used for unit testing.
        /// </summary>
        public static void ClearSingleton()
        {
            // The next Instance access builds a new factory with an empty map, so every earlier
            // registration is dropped. References already held to the old factory keep seeing its
            // map.
            _instance = null;
        }

        /// <summary>
        /// Responsible for registering the provider class for a given interface. Note that only one
        /// provider type can be registered for a given interface type.
        /// </summary>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <param name="providerClassName">Name of the provider class.</param>
        /// <returns>True on successful registration; othewise, false.</returns>
        public bool RegisterProvider(Type interfaceType, string providerClassName)
        {
            bool ret = false;

            // Rejected input returns false without logging anything.
            if (interfaceType == null || String.IsNullOrEmpty(providerClassName))
            {
                return ret;
            }

            try
            {
                // The false argument makes an unresolvable name return null instead of throwing.
                // Type.GetType expects an assembly-qualified name such as "Ns.Cls, AssemblyName"
                // unless the type lives in the calling assembly or mscorlib.
                Type providerType = Type.GetType(providerClassName, false);
                if (providerType != null)
                {
                    // Nothing checks that providerType implements interfaceType. A mismatch only
                    // surfaces later as an InvalidCastException from the cast in
                    // CreateProvider<T>.
                    if (!_interfaceMap.ContainsKey(interfaceType))
                    {
                        _interfaceMap.Add(interfaceType, providerType);
                        Log.Info("RegisterProvider. Registered provider {0} for interface {1}", providerClassName, interfaceType.Name);
                    }
                    else
                    {
                        // Update existing registration
                        _interfaceMap[interfaceType] = providerType;
                        Log.Info("RegisterProvider. Updated provider {0} for interface {1}", providerClassName, interfaceType.Name);
                    }
                    // Both a new mapping and a replaced one count as success.
                    ret = true;
                }
                else
                {
                    // The map is left unchanged and the method returns false.
                    Log.Error("RegisterProvider. Unable to retrieve Type for {0}", providerClassName);
                }
            }
            catch (Exception ex)
            {
                // Other failures from type resolution are logged here and then rethrown to the
                // caller.
                Log.Error("Unhandled Exception in RegisterProvider: {0}", ex.Message);
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Retrieves a provider of a given type.
        /// </summary>
        /// <typeparam name="T">Provider type.</typeparam>
        /// <returns>Provider of a given type if available; otherwise, null.</returns>
        public T CreateProvider<T>()
        {
            // For an interface T this stays null when no mapping exists or the class has no public
            // parameterless constructor.
            T provider = default(T);
            try
            {
                if (_interfaceMap.ContainsKey(typeof(T)))
                {
                    // Type.EmptyTypes restricts the search to a public instance constructor with
                    // no parameters, so a class with only parameterized or non-public constructors
                    // gives null here.
                    ConstructorInfo ci = _interfaceMap[typeof(T)].GetConstructor(Type.EmptyTypes);
                    if (ci != null)
                    {
                        // Each call builds a fresh instance, so nothing is cached. An exception
                        // thrown by the constructor arrives wrapped in a TargetInvocationException
                        // and is logged and rethrown by the catch below.
                        provider = (T)ci.Invoke(new object[] { });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled Exception in CreateProvider for {0}: {1}", typeof(T).Name, ex.Message);
                throw ex;
            }
            return provider;
        }

        /// <summary>
        /// Retrieves a provider of a given type.
        /// </summary>
        /// <param name="interfaceType">Type of the provider interface that was registered.</param>
        /// <returns>Provider of a given type if available; otherwise, null.</returns>
        public object CreateProvider(Type interfaceType)
        {
            object provider = null;
            try
            {
                // Uses the same lookup and construction rules as the generic overload, but returns
                // an untyped object and does no cast.
                if (_interfaceMap.ContainsKey(interfaceType))
                {
                    ConstructorInfo ci = _interfaceMap[interfaceType].GetConstructor(Type.EmptyTypes);
                    if (ci != null)
                    {
                        provider = ci.Invoke(new object[] { });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled Exception in non-generic CreateProvider for {0}: {1}", interfaceType.Name, ex.Message);
                throw ex;
            }
            return provider;
        }

        /// <summary>
        /// Returns true if there exists a provider registered for the given interface type.
        /// </summary>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <returns>True if there is a registered provider for interfaceType; otherwise, false.</returns>
        public bool IsRegistered(Type interfaceType)
        {
            return _interfaceMap.ContainsKey(interfaceType);
        }

        /// <summary>
        /// Returns the number of registered providers.
        /// </summary>
        public int Count
        {
            get
            {
                return _interfaceMap.Count;
            }
        }

        private ILogger Log
        {
            get
            {
                // The logger is obtained once, on the first log call, and reused after that.
                if (_logger == null)
                {
                    _logger = LoggingFactory.GetLogger();
                }
                return _logger;
            }
        }
    }
}
