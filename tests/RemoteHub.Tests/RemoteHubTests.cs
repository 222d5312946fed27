/*
 * Runs one full message round trip through a hub that this test hosts. NewDatabase builds a fresh
 * SQL CE database, registers the persistence and security providers, and stores a destination
 * "hub" at the hub's URL. Open reads that URL back, then starts a NativeProtocolProvider session
 * for a sender. Sender A sends an encrypted package that B then fetches. B reports its receipt on
 * the next fetch, and A then gets a system package whose payload is the acknowledgement. The
 * client registry and the hub host are torn down in finally.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Melbevia.Connect;
using Melbevia.Connect.Core;
using Melbevia.Connect.Messages;
using Melbevia.Connect.Persistence;
using Melbevia.Connect.Security;
using Melbevia.Platform.DataAccess.SqlCe;
using Melbevia.Platform.WcfTransport.Client;
using Melbevia.Platform.WcfTransport.Server;
using Xunit;

public class RemoteHubTests
{
    // The hub hosted on 127.0.0.1 as the Connect service hosts it (WcfServiceRegistry + the assembly by name), and two
    // senders, A and B, that reach it through NativeProtocolProvider at their destination "hub" of a new database.
    [Fact]
    public void PackageGoesFromOneSenderToTheOtherAndItsAcknowledgementComesBack()
    {
        // Binding to port 0 makes the OS choose a free port; the listener is stopped at once so
        // the hub can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The database has to exist before Open, because Open reads the hub's URL from it.
        NewDatabase("http://127.0.0.1:" + port + "/");

        WcfServiceRegistry hub = new WcfServiceRegistry("http", "127.0.0.1", port);
        hub.RegisterAssembly("Melbevia.Connect.Services.Remote");
        System.Transactions.Transaction.Current = null;   // as MelbeviaConnect does after Mono's ServiceHost.Open
        WcfClientRegistry.Instance.RegisterAssembly("Melbevia.Connect");
        try
        {
            // A payload of 2,022 characters, checked whole after the encrypted trip through the
            // hub.
            string payload = "<order id='1'>" + new string('x', 2000) + "</order>";
            Package package = new Package();
            package.PackageId = Guid.NewGuid();
            package.PackageTypeName = "Order";
            package.PayloadTypeId = PayloadType.Message;
            package.Payload = payload;

            using (NativeProtocolProvider a = Open("A"))
            using (NativeProtocolProvider b = Open("B"))
            {
                SendMessageRequest send = new SendMessageRequest("A", package);
                send.IsEncrypted = true;
                // Only the sender id goes in the request; the package travels through the hub to
                // B.
                Assert.Equal(PackageStatusType.Success, a.SendMessage(send).Status);

                GetMessageRequest get = new GetMessageRequest("B");
                GetMessageResponse received = b.GetMessage(get);
                Assert.Equal(package.PackageId, received.Package.PackageId);
                Assert.Equal(payload, received.Package.Payload);

                // This fetch also reports B's receipt of the previous package (its id, a new
                // receipt id and ReceiveSucceeded); with nothing else queued, the answer is
                // NoPendingMessages.
                get.LastRetrievedMessageId = package.PackageId;
                get.LastRetrievedMessageReceiptId = Guid.NewGuid();
                get.LastRetrievedMessageStatus = PackageStatusType.ReceiveSucceeded;
                Assert.Equal(PackageStatusType.NoPendingMessages, b.GetMessage(get).Status);

                GetMessageResponse status = a.GetMessage(new GetMessageRequest("A"));
                Assert.True(status.Package.IsSystemPackage);
                // The acknowledgement arrives as a serialized MessagePackageStatus in the system
                // package's payload and names the original package and the status B reported.
                MessagePackageStatus acknowledgement = (MessagePackageStatus)MessageBase.Desserialize(status.Package.Payload);
                Assert.Equal(package.PackageId, acknowledgement.PackageId);
                Assert.Equal(PackageStatusType.ReceiveSucceeded, acknowledgement.Status);
            }
        }
        finally
        {
            // Clearing the client singleton means later tests do not reuse this run's
            // registrations, and disposing the registry closes the hub.
            WcfClientRegistry.ClearSingleton();
            hub.Dispose();
        }
    }

    /// <summary>
    /// Looks up the "hub" destination URL in a short-lived context that is disposed before the
    /// session starts; the test fails at once if InitiateSession returns false.
    /// </summary>
    private static NativeProtocolProvider Open(string senderId)
    {
        RemoteSessionSettings settings = new RemoteSessionSettings();
        settings.SenderId = senderId;
        settings.DestinationName = "hub";
        using (IPersistenceContext context = Context())
        {
            settings.DestinationAddress = new Uri(ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>().GetPackageDestinationByName(context, "hub").Url);
        }
        NativeProtocolProvider provider = new NativeProtocolProvider();
        Assert.True(provider.InitiateSession(settings));
        return provider;
    }

    // A new SQL CE database (on the stand-in) with the destination "hub", reached as the service reaches it.
    private static void NewDatabase(string hubUrl)
    {
        // SQL CE opens an existing file, so an empty one is created and its handle closed before
        // the connection string points at it.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".sdf");
        File.Create(file).Close();
        SqlCeDataAccessConfig config = new SqlCeDataAccessConfig();
        config.DataAccessAlias = "default-IxsaVan";
        config.FullConnectionString = "Data Source=" + file;
        Melbevia.Platform.DataAccess.DataConnectionManager.GetDefaultManager().LoadConfiguration(config);

        // The factory is reset first so that this run's registrations, given as type-name strings,
        // replace any from an earlier test.
        ProviderFactory.ClearSingleton();
        ProviderFactory.Instance.RegisterProvider(typeof(IPackagePersistence), "Melbevia.Connect.Persistence.SqlCePackagePersistence,Melbevia.Connect.Persistence");
        ProviderFactory.Instance.RegisterProvider(typeof(IConfigurationPersistence), "Melbevia.Connect.Persistence.SqlCeConfigurationPersistence,Melbevia.Connect.Persistence");
        ProviderFactory.Instance.RegisterProvider(typeof(IPersistenceContext), "Melbevia.Connect.Persistence.SqlPersistenceContext,Melbevia.Connect.Persistence");
        ProviderFactory.Instance.RegisterProvider(typeof(ISecurityProvider), "Melbevia.Connect.Core.Security.NativeSecurityProvider,Melbevia.Connect.Core");

        using (Stream stream = typeof(IPackagePersistence).Assembly.GetManifestResourceStream("Melbevia.Connect.Persistence.Schema.RCTables.sql"))
        using (StreamReader reader = new StreamReader(stream))
        using (IPersistenceContext context = Context())
        {
            // The embedded schema script is split on ';' and run one statement per command, since
            // SQL CE takes a single statement at a time.
            foreach (string statement in reader.ReadToEnd().Split(';'))
            {
                // Skips blank pieces, such as the one after the final ';'.
                if (statement.Trim().Length > 0)
                {
                    context.DBConnection.DataAccessor.ExecuteNonQuery(context.DBConnection, CommandType.Text, statement, null);
                }
            }
            IConfigurationPersistence configuration = ProviderFactory.Instance.CreateProvider<IConfigurationPersistence>();
            // Default data goes in first because it supplies the protocol providers that the
            // destination's protocol type is chosen from.
            configuration.PopulateDefaultConfigurationData(context);
            PackageDestination destination = new PackageDestination();
            destination.DestinationName = "hub";
            destination.Url = hubUrl;
            // The first provider whose type name contains "NativeProtocolProvider" gives the
            // protocol type; if none matches, Find returns null and this line throws.
            destination.ProtocolTypeId = configuration.GetProtocolProviders(context).Find(p => p.ProviderTypeName.Contains("NativeProtocolProvider")).ProtocolTypeId;
            configuration.AddPackageDestination(context, destination);
        }
    }

    /// <summary>
    /// Returns a context with its connection already open; the caller owns it and disposes it.
    /// </summary>
    private static IPersistenceContext Context()
    {
        IPersistenceContext context = ProviderFactory.Instance.CreateProvider<IPersistenceContext>();
        context.OpenDBConnection();
        return context;
    }
}
