/*
 * Exposes a session-scoped WCF service that reads and writes configuration records by delegating
 * to an IConfigurationPersistence provider. The records are protocol providers, the sender,
 * package destinations and destination groups, package types and the local options. Every
 * operation follows the same path: it gets the persistence provider from ProviderFactory, creates
 * a disposable IPersistenceContext, opens its database connection, makes one persistence call and
 * returns that call's result. Write operations also open the context's transaction scope first and
 * call Complete only after the persistence call returns. The int-returning Update methods treat an
 * id of 0 as a new record and any other id as an update. Apart from the scheduled-operations
 * refresh after a destination save, every exception goes to FaultHelper.ThrowServiceFault along
 * with an operation name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Melbevia.Connect.Core;
using Melbevia.Connect.Persistence;
using Melbevia.Platform.Logging;
using Melbevia.Platform.WcfTransport;

namespace Melbevia.Connect.Services.Local
{
    /// <summary>
    /// WCF creates one instance per client session, and ConcurrencyMode.Multiple lets calls on that
    /// instance run at the same time. Each method builds its own provider and context, so the
    /// lazily created logger is the only field calls share. UseSynchronizationContext = false means
    /// calls are not posted to a synchronization context captured when the host opened.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ConfigurationServices : IConfigurationServices
    {
        /// <summary>
        /// Backing field for Log; it stays null until that property is first read.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Saves a protocol provider and returns its id. A ProtocolTypeId of 0 inserts the record
        /// and returns whatever AddProtocolProvider returns. Any other value, negative ones
        /// included, takes the update path and returns that same id only when the update reports
        /// success. Example: ProtocolTypeId 7 with UpdateProtocolProvider returning false gives a
        /// result of 0.
        /// </summary>
        public int UpdateProtocolProvider(ProtocolProvider protocolProvider)
        {
            var result = 0;
            try
            {
                // The null check sits inside the try, so a null argument is reported through
                // ThrowServiceFault like any persistence error instead of escaping as a raw
                // exception.
                if (protocolProvider == null)
                    throw new NullReferenceException("ProtocolProvider cannot be null");

                // A fresh persistence provider is requested on every call. A null result becomes
                // an exception before any context or connection is created.
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                // The context is disposed when this block exits, whether or not the save
                // succeeded.
                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    // The transaction scope is created before the connection is opened, so the
                    // connection opens inside the scope. Every write method here keeps this order;
                    // keep it when adding steps.
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        if (protocolProvider.ProtocolTypeId == 0)
                            result = provider.AddProtocolProvider(context, protocolProvider);
                        else
                        {
                            var success = provider.UpdateProtocolProvider(context, protocolProvider);
                            if (success)
                                result = protocolProvider.ProtocolTypeId;
                        }
                        // Complete is the last step in the scope and is reached only when the add
                        // or update returned without throwing. An exception skips it, and the
                        // scope is disposed without being completed. A false result from
                        // UpdateProtocolProvider still reaches Complete.
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // The string passed here labels the fault. If ThrowServiceFault returns instead of
                // throwing, the method falls through and returns the initial 0.
                FaultHelper.ThrowServiceFault("UpdateProtocolProvider", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads one protocol provider by id on a plain connection with no transaction scope. Ids
        /// of 0 or below are rejected before any provider is created.
        /// </summary>
        public ProtocolProvider GetProtocolProvider(int protocolTypeId)
        {
            ProtocolProvider result = null;
            try
            {
                if (protocolTypeId <= 0)
                    throw new ArgumentOutOfRangeException("protocolTypeId argument is invalid");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetProtocolProvider(context, protocolTypeId);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetProtocolProvider", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads all protocol providers on a plain connection with no transaction.
        /// </summary>
        public IList<ProtocolProvider> GetProtocolProviders()
        {
            // The list starts empty, so a caller gets an empty list if ThrowServiceFault returns.
            // On success it is replaced by whatever GetProtocolProviders returns.
            IList<ProtocolProvider> result = new List<ProtocolProvider>();
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetProtocolProviders(context);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetProtocolProviders", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes a protocol provider inside a transaction and returns the persistence provider's
        /// own success flag. Ids of 0 or below are rejected before any provider is created.
        /// </summary>
        public bool DeleteProtocolProvider(int protocolTypeId)
        {
            var result = false;
            try
            {
                if (protocolTypeId <= 0)
                    throw new ArgumentOutOfRangeException("protocolTypeId argument is invalid");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        // The flag is stored before Complete runs, so a false result from the
                        // delete is still committed through the same scope path.
                        result = provider.DeleteProtocolProvider(context, protocolTypeId);
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("DeleteProtocolProvider", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads the sender record. No id is involved; the persistence call receives only the
        /// context.
        /// </summary>
        public Sender GetSender()
        {
            Sender result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetSender(context);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetSender", ex);
            }
            return result;
        }

        /// <summary>
        /// Writes the sender record inside a transaction. There is no add-or-update split on an id
        /// here.
        /// </summary>
        public bool UpdateSender(Sender sender)
        {
            var result = false;
            try
            {
                if (sender == null)
                    throw new NullReferenceException("Passed Parameter [Sender Class Object] was null");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        // Any value returned by this call is not used; success is judged only by
                        // the absence of an exception.
                        provider.UpdateSender(context, sender);
                        transactionScope.Complete();
                    }
                }
                // result becomes true only after the scope has been completed and the context
                // disposed without an exception. A true return therefore means the whole update
                // ran through.
                result = true;
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("UpdateSender", ex);
            }
            return result;
        }

        /// <summary>
        /// Saves a package destination with the same rule as the other Update methods, then asks
        /// ContactManager to refresh its scheduled operations. Example: DestinationId 0 returns the
        /// value from AddPackageDestination. DestinationId 12 returns 12 if the update reports
        /// success, and 0 otherwise.
        /// </summary>
        public int UpdatePackageDestination(PackageDestination packageDest)
        {
            var result = 0;
            try
            {
                if (packageDest == null)
                    throw new NullReferenceException("Passed Parameter [PackageDestination Class Object] was null");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        // 0 selects an insert; every other id, including negative ones, goes to
                        // UpdatePackageDestination.
                        if (packageDest.DestinationId == 0)
                            result = provider.AddPackageDestination(context, packageDest);
                        else
                        {
                            var success = provider.UpdatePackageDestination(context, packageDest);
                            if (success)
                                result = packageDest.DestinationId;
                        }
                        transactionScope.Complete();
                    }
                    // The refresh runs after the scope has been completed and disposed, still
                    // inside the context's using block. It runs even when the update reported
                    // false and result is 0. A failure here is caught locally, so the saved
                    // destination stands and its id is still returned.
                    try
                    {
                        ContactManager.Instance.RefreshScheduledOperations();
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, not the stack trace. Log creates
                        // the logger the first time it is read.
                        Log.Error("Exception from call to RefreshScheduledOperations: {0}", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("UpdatePackageDestination", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Looks up a destination by name. The name is passed through unchecked, so a null or empty
        /// value reaches GetPackageDestinationByName as given.
        /// </summary>
        public PackageDestination GetPackageDestinationByName(string name)
        {
            PackageDestination result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageDestinationByName(context, name);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestinationByName", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads one destination by id. The id goes to GetPackageDestinationById as given, with no
        /// range check before the call.
        /// </summary>
        public PackageDestination GetPackageDestination(int destinationId)
        {
            PackageDestination result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageDestinationById(context, destinationId);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestination", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads all package destinations on a plain connection.
        /// </summary>
        public List<PackageDestination> GetPackageDestinations()
        {
            // result starts as null here, unlike the empty lists in GetProtocolProviders and
            // GetPackageDestinationGroups. If ThrowServiceFault returns, this method returns null.
            List<PackageDestination> result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageDestinations(context);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestinations", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes a destination by id inside a transaction and returns the persistence provider's
        /// flag. The id is not range-checked. No refresh of scheduled operations follows, unlike
        /// after a save.
        /// </summary>
        public bool DeletePackageDestination(int destinationId)
        {
            var result = false;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        result = provider.DeletePackageDestination(context, destinationId);
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("DeletePackageDestination", ex);
            }
            return result;
        }

        /// <summary>
        /// Saves a destination group. DestinationGroupId 0 inserts through
        /// AddPackageDestinationGroup and returns its value. Otherwise the update runs, and the
        /// same id comes back only when the update reports success, with 0 returned on failure.
        /// </summary>
        public int UpdatePackageDestinationGroup(PackageDestinationGroup destGroup)
        {
            var result = 0;
            try
            {
                if (destGroup == null)
                    throw new NullReferenceException("Passed Parameter [PackageDestinationGroup Class Object] was null");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        // Example: a group with DestinationGroupId 4 whose update returns true
                        // yields 4; with id 0 the result is whatever AddPackageDestinationGroup
                        // returned.
                        if (destGroup.DestinationGroupId == 0)
                            result = provider.AddPackageDestinationGroup(context, destGroup);
                        else
                        {
                            var success = provider.UpdatePackageDestinationGroup(context, destGroup);
                            if (success)
                                result = destGroup.DestinationGroupId;
                        }
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("UpdatePackageDestinationGroup", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads a group by numeric id through the int overload of GetPackageDestinationGroup. The
        /// id is not range-checked.
        /// </summary>
        public PackageDestinationGroup GetPackageDestinationGroup(int destinationGrpId)
        {
            PackageDestinationGroup result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageDestinationGroup(context, destinationGrpId);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestinationGroup", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads a group by name. The name is not checked before the persistence call.
        /// </summary>
        public PackageDestinationGroup GetPackageDestinationGroupByName(string destinationGrpName)
        {
            PackageDestinationGroup result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    // This uses the same persistence method name as the id lookup, but the string
                    // argument selects the overload that takes the group name.
                    result = provider.GetPackageDestinationGroup(context, destinationGrpName);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestinationGroupByName", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads all destination groups on a plain connection.
        /// </summary>
        public List<PackageDestinationGroup> GetPackageDestinationGroups()
        {
            // Starts as an empty list, which is what a caller gets if ThrowServiceFault returns.
            var result = new List<PackageDestinationGroup>();
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageDestinationGroups(context);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageDestinationGroups", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes a group by id inside a transaction and returns the persistence provider's flag.
        /// The id is not range-checked.
        /// </summary>
        public bool DeletePackageDestinationGroup(int destinationGrpId)
        {
            var result = false;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        result = provider.DeletePackageDestinationGroup(context, destinationGrpId);
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("DeletePackageDestinationGroup", ex);
            }
            return result;
        }

        /// <summary>
        /// Saves a package type after filling unset purge statuses with defaults, then applies the
        /// zero-means-insert rule on PackageTypeId.
        /// </summary>
        public int UpdatePackageType(PackageType packageType)
        {
            var result = 0;
            try
            {
                if (packageType == null)
                    throw new NullReferenceException("Passed Parameter [PackageType Class Object] was null");

                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                // A status of None is replaced with the value a newly constructed PackageType
                // carries, so a caller that leaves either status unset gets that default written.
                // Each status is checked on its own. Example: Inbound None with Outbound set
                // replaces only Inbound. The change is made on the received object before the
                // context is created, so it stays even if the save fails.
                if (packageType.InboundPurgableStatus == PackageStatusType.None)
                    packageType.InboundPurgableStatus = new PackageType().InboundPurgableStatus;
                if (packageType.OutboundPurgableStatus == PackageStatusType.None)
                    packageType.OutboundPurgableStatus = new PackageType().OutboundPurgableStatus;

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        // 0 inserts and returns AddPackageType's value. Any other id updates and
                        // returns that id on success, otherwise 0.
                        if (packageType.PackageTypeId == 0)
                            result = provider.AddPackageType(context, packageType);
                        else
                        {
                            var success = provider.UpdatePackageType(context, packageType);
                            if (success)
                                result = packageType.PackageTypeId;
                        }
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("UpdatePackageType", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads a package type by id through the int overload. The fault label
        /// "GetPackageType(int)" tells it apart from the name lookup.
        /// </summary>
        public PackageType GetPackageType(int packageTypeId)
        {
            PackageType result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageType(context, packageTypeId);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageType(int)", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads a package type by name. The name is not checked before the call.
        /// </summary>
        public PackageType GetPackageTypeByName(string packageTypeName)
        {
            PackageType result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    // The string argument selects the name overload of GetPackageType.
                    result = provider.GetPackageType(context, packageTypeName);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageTypeByName", ex);
            }
            return result;
        }
        
        /// <summary>
        /// Reads all package types on a plain connection.
        /// </summary>
        public IList<PackageType> GetPackageTypes()
        {
            // Starts as an empty list, so a caller gets an empty collection if ThrowServiceFault
            // returns. It is replaced by the persistence result on success.
            IList<PackageType> result = new List<PackageType>();
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetPackageTypes(context);
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("GetPackageTypes", ex);
            }
            return result;
        }

        /// <summary>
        /// Deletes a package type by id inside a transaction and returns the persistence provider's
        /// flag. The id goes through without a range check.
        /// </summary>
        public bool DeletePackageType(int packageTypeId)
        {
            var result = false;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    using (var transactionScope = context.CreateTransactionScope())
                    {
                        context.OpenDBConnection();
                        result = provider.DeletePackageType(context, packageTypeId);
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                FaultHelper.ThrowServiceFault("DeletePackageType", ex);
            }
            return result;
        }

        /// <summary>
        /// Reads the local options record on a plain connection with no transaction.
        /// </summary>
        public LocalConfigurationOptions GetLocalConfigOptions()
        {
            LocalConfigurationOptions result = null;
            try
            {
                var provider = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
                if (provider == null)
                    throw new NullReferenceException("Unable to get IConfigurationPersistence provider");

                using (var context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>())
                {
                    context.OpenDBConnection();
                    result = provider.GetLocalOptions(context);
                }
            }
            catch (Exception ex)
            {
                // The fault label here is "GetConfigOptions()", not the method's own name. Search
                // for that string when tracing faults from this operation.
                FaultHelper.ThrowServiceFault("GetConfigOptions()", ex);
            }
            return result;
        }

        /// <summary>
        /// Creates the logger from LoggingFactory on first read and returns the cached one after
        /// that. In this class it is read only on the error path of UpdatePackageDestination.
        /// </summary>
        private ILogger Log
        {
            get { return _logger ?? (_logger = LoggingFactory.GetLogger()); }
        }
    }
}
