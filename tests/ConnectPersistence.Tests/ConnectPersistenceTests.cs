/*
 * Tests the Connect persistence layer, the contact engine, the purge and session encryption, with
 * database tests each against a new SQL CE file. NewDatabase points the default
 * DataConnectionManager at that file, resets the ProviderFactory singleton, registers the SqlCe
 * providers and runs the embedded schema script. Every later Context, Config, PackageServices,
 * ContactManager or PurgeManager call resolves its providers through that shared factory, so each
 * database test calls NewDatabase first. Context opens one connection per using block, and
 * AddDestinationAndType seeds the configuration that dispatch and contact depend on. The schedule
 * and encryption tests touch no database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using Melbevia.Connect;
using Melbevia.Connect.Core;
using Melbevia.Connect.Core.Operations;
using Melbevia.Connect.Core.Security;
using Melbevia.Connect.Security;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Services.Local;
using Melbevia.Platform.DataAccess.SqlCe;
using Xunit;

public class ConnectPersistenceTests
{
    // A new SQL CE database file (on the stand-in) made from the schema that ships in Melbevia.Connect.Persistence,
    // reached the way the service reaches it: DataConnectionManager "default-IxsaVan" and the SqlCe providers by name.
    private static void NewDatabase()
    {
        // The "N" format writes the Guid as 32 hex digits with no hyphens, so each call gets its
        // own file name in the temp folder.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
        // File.Create returns an open stream, and closing it at once leaves no handle on the new
        // file when the data provider opens it.
        File.Create(file).Close();
        SqlCeDataAccessConfig config = new SqlCeDataAccessConfig();
        config.DataAccessAlias = "default-IxsaVan";
        config.FullConnectionString = "Data Source=" + file;
        Melbevia.Platform.DataAccess.DataConnectionManager.GetDefaultManager().LoadConfiguration(config);

        // Clearing the singleton first means Instance below is a fresh factory, which then
        // receives only this database's three provider registrations.
        ProviderFactory.ClearSingleton();
        // Providers are registered as "Type,Assembly" strings, so the factory resolves them by
        // name rather than through a compile-time reference.
        ProviderFactory.Instance.RegisterProvider(typeof(IPackagePersistence), "Melbevia.Connect.Persistence.SqlCePackagePersistence,Melbevia.Connect.Persistence");
        ProviderFactory.Instance.RegisterProvider(typeof(IConfigurationPersistence), "Melbevia.Connect.Persistence.SqlCeConfigurationPersistence,Melbevia.Connect.Persistence");
        ProviderFactory.Instance.RegisterProvider(typeof(IPersistenceContext), "Melbevia.Connect.Persistence.SqlPersistenceContext,Melbevia.Connect.Persistence");

        string schema;
        // The schema is a manifest resource of the assembly that defines IPackagePersistence. A
        // wrong resource name gives a null stream, which the StreamReader constructor rejects with
        // an exception.
        using (Stream stream = typeof(IPackagePersistence).Assembly.GetManifestResourceStream("Melbevia.Connect.Persistence.Schema.RCTables.sql"))
        using (StreamReader reader = new StreamReader(stream))
        {
            schema = reader.ReadToEnd();
        }
        using (IPersistenceContext context = Context())
        {
            // Each ';'-separated piece of the script runs as its own command on the one open
            // connection.
            foreach (string statement in schema.Split(';'))
            {
                // The split leaves a blank or whitespace-only piece after the last ';', and those
                // pieces are skipped rather than sent as empty commands.
                if (statement.Trim().Length > 0)
                {
                    context.DBConnection.DataAccessor.ExecuteNonQuery(context.DBConnection, CommandType.Text, statement, null);
                }
            }
        }
    }

    /// <summary>
    /// Returns an already opened context that the caller owns and disposes with using, so each
    /// block has its own connection.
    /// </summary>
    private static IPersistenceContext Context()
    {
        IPersistenceContext context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
        context.OpenDBConnection();
        return context;
    }

    /// <summary>
    /// Each read creates a new provider from the factory, so it always uses whatever NewDatabase
    /// registered last.
    /// </summary>
    private static IConfigurationPersistence Config
    {
        get { return ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>(); }
    }

    // A destination and a package type that goes to it, added as IConfigurationServices adds them.
    private static int AddDestinationAndType(string destinationName, string typeName, string url = "http://127.0.0.1:8001/", int? protocolTypeId = null)
    {
        using (IPersistenceContext context = Context())
        {
            PackageDestination destination = new PackageDestination();
            destination.DestinationName = destinationName;
            destination.Url = url;
            destination.ProtocolTypeId = protocolTypeId;
            // In the "min hour dom month dow" form tested below, this schedule means 04:30 on days
            // 1–31 of any month and on any weekday.
            destination.ContactSchedule = "30 4 1-31 * *";
            // The destination is added before the type because the type's destination list needs
            // its id.
            int destinationId = Config.AddPackageDestination(context, destination);

            PackageType packageType = new PackageType();
            packageType.Name = typeName;
            packageType.Description = "Orders";
            packageType.IsCompressionEnabled = true;
            // Listing the destination here is what routes dispatched packages of this type to it.
            packageType.Destinations.Add(new PackageTypeDestination(destinationId));
            Config.AddPackageType(context, packageType);
            return destinationId;
        }
    }

    // A destination and a package type are created and read back from a new database.
    [Fact]
    public void DestinationAndPackageTypeAreStoredAndReadBack()
    {
        NewDatabase();
        int destinationId = AddDestinationAndType("MelbeviaHost", "Order");

        using (IPersistenceContext context = Context())
        {
            PackageDestination destination = Config.GetPackageDestinationByName(context, "MelbeviaHost");
            Assert.Equal(destinationId, destination.DestinationId);
            Assert.Equal("http://127.0.0.1:8001/", destination.Url);
            Assert.Equal("30 4 1-31 * *", destination.ContactSchedule);
            Assert.NotNull(destination.CreationTimestamp);

            PackageType packageType = Config.GetPackageType(context, "Order");
            Assert.Equal("Orders", packageType.Description);
            Assert.True(packageType.IsCompressionEnabled);
            // Assert.Single fails unless the type has exactly one destination, and it returns that
            // destination for the id check.
            Assert.Equal(destinationId, Assert.Single(packageType.Destinations).DestinationId);
        }
    }

    // A package dispatched through PackageServices (as the agent calls it) is stored as Pending for the
    // type's destination, and the contact engine's query for that destination returns it.
    [Fact]
    public void DispatchedPackageIsPendingForTheContactEngine()
    {
        NewDatabase();
        int destinationId = AddDestinationAndType("MelbeviaHost", "Order");
        using (IPersistenceContext context = Context())
        {
            Config.PopulateDefaultConfigurationData(context);
        }

        // Dispatch opens no context of its own here, and the stored package is read back in a new
        // context below.
        Package package = Dispatch("<order id='1'/>");

        using (IPersistenceContext context = Context())
        {
            IPackagePersistence packages = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
            // Only packages Pending for this destination are asked for, and Single fails if
            // dispatch stored none or several.
            Package pending = Assert.Single(packages.GetOutboundPackages(context, PackageStatusType.Pending, destinationId));
            Assert.Equal(package.PackageId, pending.PackageId);
            Assert.Equal("Order", pending.PackageTypeName);
            Assert.Equal("<order id='1'/>", pending.Payload);
            // The test expects this flag to come from the type's IsCompressionEnabled, which
            // AddDestinationAndType sets to true.
            Assert.True(pending.IsCompressionRequested);
            Assert.Equal(PackageStatusType.Pending, packages.GetPackageOutboundStatus(context, package.PackageId, destinationId).Status);
        }
    }

    // an inbound package that names its type by id alone, with an empty or no type name, is received
    [Fact]
    public void InboundPackageWithOnlyATypeIdIsReceived()
    {
        NewDatabase();
        AddDestinationAndType("MelbeviaHost", "Order");
        IPackagePersistence persistence = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
        // Both an empty name and a null name are tried, each with a new package, context and
        // transaction.
        foreach (string name in new[] { string.Empty, null })
        {
            Package package = new Package();
            package.PackageId = Guid.NewGuid();
            package.SenderId = "MelbeviaHost";
            package.PackageTypeName = name;
            package.PayloadTypeId = PayloadType.Message;
            package.Payload = "<order id='1'/>";
            using (IPersistenceContext context = Context())
            using (PersistenceTransactionScope transaction = context.CreateTransactionScope())
            {
                package.PackageTypeId = Config.GetPackageType(context, "Order").PackageTypeId;
                Assert.NotEqual(Guid.Empty, persistence.ReceivePackage(context, package));
                transaction.Complete();
            }
            // The test checks the package object after the receive and expects its type name to be
            // filled in from the id in both cases.
            Assert.Equal("Order", package.PackageTypeName);
        }
    }

    /// <summary>
    /// Builds a message package of type "Order" with a new id and requires DispatchPackage to
    /// return true. Callers compare stored rows against the returned object.
    /// </summary>
    private static Package Dispatch(string payload)
    {
        Package package = new Package();
        package.PackageId = Guid.NewGuid();
        package.PackageTypeName = "Order";
        package.PayloadTypeId = PayloadType.Message;
        package.Payload = payload;
        Assert.True(new PackageServices().DispatchPackage(package));
        return package;
    }

    // The contact engine sends pending packages to a file: destination (LocalFileCopyProtocolProvider,
    // whose GetMessage answers NotSupported), ends that contact and serves the next one.
    [Fact]
    public void ContactEngineCopiesPendingPackagesToAFolderDestination()
    {
        NewDatabase();
        int protocolTypeId;
        using (IPersistenceContext context = Context())
        {
            Config.PopulateDefaultConfigurationData(context);
            // The file-copy provider is chosen by a substring of its type name. If no provider
            // matches, Find returns null and reading ProtocolTypeId throws.
            protocolTypeId = Config.GetProtocolProviders(context).Find(p => p.ProviderTypeName.Contains("LocalFileCopy")).ProtocolTypeId;
        }
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        AddDestinationAndType("Peer", "Order", new Uri(folder + "/").AbsoluteUri, protocolTypeId);

        try
        {
            // The same running engine serves both payloads, which checks that it takes a second
            // contact after finishing the first.
            ContactManager.Instance.Start();
            foreach (string payload in new[] { "first", "second" })
            {
                Package package = Dispatch(payload);
                // The copy is written after ContactDestination returns, hence the polling below.
                Assert.True(ContactManager.Instance.ContactDestination("Peer"));
                string copy = Path.Combine(folder, package.PackageId + ".msg");
                // Polls up to 100 times at 100 ms, about 10 s in all, for <PackageId>.msg. If the
                // file never appears, ReadAllText throws.
                for (int i = 0; i < 100 && !File.Exists(copy); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(payload, File.ReadAllText(copy));
            }
        }
        finally
        {
            // The singleton is reset in finally, so a failed assertion still leaves no started
            // engine behind.
            ContactManager.ClearSingleton();
        }
    }

    // The purge as the service registers it (PurgeManager over the SQL CE persistence), with purge days 0: a
    // delivered file package goes with its outbound file, a pending one and its file stay.
    [Fact]
    public void PurgeRemovesDeliveredPackagesAndTheirFilesAndKeepsPendingOnes()
    {
        NewDatabase();
        int destinationId = AddDestinationAndType("MelbeviaHost", "Order");
        string outbound = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(outbound);
        using (IPersistenceContext context = Context())
        {
            Config.PopulateDefaultConfigurationData(context);
            LocalConfigurationOptions options = Config.GetLocalOptions(context);
            // Purge days of 0 let the purge take a delivered package as soon as it runs.
            options.InboundPurgeDays = 0;
            options.OutboundPurgeDays = 0;
            options.OutboundPackagePath = outbound;
            Config.UpdateLocalOptions(context, options);
        }
        Package[] packages = new Package[2];
        for (int i = 0; i < 2; i++)
        {
            packages[i] = new Package();
            packages[i].PackageId = Guid.NewGuid();
            packages[i].PackageTypeName = "Order";
            // Both packages carry file payloads, 0.csv and 1.csv, written inside the configured
            // outbound folder.
            packages[i].PayloadTypeId = PayloadType.File;
            packages[i].PayloadPath = Path.Combine(outbound, i + ".csv");
            File.WriteAllText(packages[i].PayloadPath, "sku,qty");
            Assert.True(new PackageServices().DispatchPackage(packages[i]));
        }
        IPackagePersistence persistence = ProviderFactory.Instance.CreateProvider<IPackagePersistence>();
        using (IPersistenceContext context = Context())
        {
            // Only the first package is marked Delivered; the second stays Pending as the control.
            persistence.UpdatePackageOutboundStatus(context, packages[0].PackageId, destinationId, PackageStatusType.Delivered, "delivered");
        }
        // Lets time pass between the status change and a purge run with a zero-day age.
        System.Threading.Thread.Sleep(100);

        // Registered here because NewDatabase registers only the three providers the other tests
        // need.
        ProviderFactory.Instance.RegisterProvider(typeof(IPurgeProcessor), "Melbevia.Connect.Persistence.PurgeManager,Melbevia.Connect.Persistence");
        Assert.True(ProviderFactory.Instance.CreateProvider<IPurgeProcessor>().PurgeProcessing());

        using (IPersistenceContext context = Context())
        {
            // A null status means the purge removed the delivered package's outbound row.
            Assert.Null(persistence.GetPackageOutboundStatus(context, packages[0].PackageId, destinationId));
            Assert.Equal(PackageStatusType.Pending, persistence.GetPackageOutboundStatus(context, packages[1].PackageId, destinationId).Status);
        }
        Assert.False(File.Exists(packages[0].PayloadPath));
        Assert.True(File.Exists(packages[1].PayloadPath));
    }

    // A destination's contact schedule ("min hour dom month dow", entries split by '/') says when a contact is due.
    [Fact]
    public void ContactScheduleSaysWhenAContactIsDue()
    {
        // Two entries are split at '/': "30 4 1-31 * *" (04:30 on any day) and "0,15 12-13 * *
        // 1-5" (minutes 0 and 15 of hours 12 and 13, on weekdays 1–5).
        ScheduledOperation operation = new ScheduledOperation(OperationRequestType.ContactSingleDestination, 1, "MelbeviaHost",
            "30 4 1-31 * * / 0,15 12-13 * * 1-5");

        // 04:30 matches the first entry exactly, and 04:31 below matches neither entry.
        Assert.True(operation.IsTimeForContact(new DateTime(2024, 3, 9, 4, 30, 0), TimeSpan.Zero));
        Assert.False(operation.IsTimeForContact(new DateTime(2024, 3, 9, 4, 31, 0), TimeSpan.Zero));
        Assert.True(operation.IsTimeForContact(new DateTime(2024, 3, 11, 13, 15, 0), TimeSpan.Zero));   // Monday
        // 13:15 on a Saturday fits the minute and hour of the second entry but not weekdays 1–5,
        // since DayOfWeek.Saturday is 6.
        Assert.False(operation.IsTimeForContact(new DateTime(2024, 3, 9, 13, 15, 0), TimeSpan.Zero));   // Saturday
        // 11:59 falls outside hours 12–13, but the one-minute window reaches 12:00 on a Monday,
        // which matches minute 0 of the second entry.
        Assert.True(operation.IsTimeForContact(new DateTime(2024, 3, 11, 11, 59, 0), TimeSpan.FromMinutes(1)));
    }

    // The sender's credentials carry its public key; session keys the destination encrypts with it are
    // restored by SessionInfo.DecryptKeys, and a payload encrypted with them reads back at the destination.
    [Fact]
    public void SessionKeysSentForThePublicKeyDecryptThePayload()
    {
        PackageDestination destination = new PackageDestination();
        // These two values come back as the sender credentials' UserId and Password.
        destination.ContactCredentials = "store1";
        destination.ContactPassword = "secret";
        SessionInfo atDestination = new SessionInfo();
        SessionInfo atSender = new SessionInfo();
        using (NativeSecurityProvider security = new NativeSecurityProvider())
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
        using (RijndaelManaged aes = new RijndaelManaged())
        {
            UserIdAndPasswordSenderCredentials credentials = Assert.IsType<UserIdAndPasswordSenderCredentials>(security.GetSenderCredentials(destination));
            Assert.Equal("store1", credentials.UserId);
            Assert.Equal("secret", credentials.Password);

            rsa.ImportParameters(credentials.PublicKey);
            // The destination side keeps the plain AES key and IV, while the sender side gets only
            // RSA-encrypted copies, with OAEP padding because the flag is true.
            atDestination.Key = aes.Key;
            atDestination.IV = aes.IV;
            atSender.EncryptedKey = rsa.Encrypt(aes.Key, true);
            atSender.EncryptedIV = rsa.Encrypt(aes.IV, true);
            // DecryptKeys must turn the encrypted pair back into the same key and IV, or the
            // payload below cannot be read at the destination.
            atSender.DecryptKeys();

            // The ciphertext must differ from the plain text, and decrypting it with the
            // destination's plain key proves both sides hold the same key.
            string sent = security.Encrypt(atSender, "<order id='1'/>");
            Assert.NotEqual("<order id='1'/>", sent);
            Assert.Equal("<order id='1'/>", security.Decrypt(atDestination, sent));
        }
    }
}
