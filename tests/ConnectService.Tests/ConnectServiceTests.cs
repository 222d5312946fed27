/*
 * Runs the built service as a separate process and drives it as a client. ConnectServiceFixture
 * finds the service's Debug build by walking up from the test folder and copies its binaries into
 * a new temp folder. It rewrites the copied config's quoted "8000" and ":8002/" to 18000 and
 * 18002, opens a UDP listener for status broadcasts, starts the service with mono-service and
 * waits until the configuration service answers. Dispose stops the service through its lock file
 * and deletes the folder. All ConnectServiceTests share one fixture, so Configure creates the
 * sender, destination and type only when "Drop" is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Melbevia.Connect;
using Melbevia.Connect.Wcf.Bindings;
using Melbevia.Platform.WcfTransport;
using Melbevia.Platform.WcfTransport.Client;
using Xunit;

// Receives the service's soap.udp status broadcasts.
public class StatusListener : INotificationServices
{
    /// <summary>
    /// The test blocks on TryTake with a timeout until the WCF thread adds a broadcast here.
    /// </summary>
    public static readonly BlockingCollection<StatusNotificationRequest> Received = new BlockingCollection<StatusNotificationRequest>();

    public void PackageStatusChanged(PackageStatusEventArgs args)
    {
        // Every notification is kept, including those for other packages, so readers skip entries
        // until they find theirs.
        Received.Add(args.Request);
    }
}

// The service built in 013, copied to a new folder (new database, new package folders) on other ports and started
// with mono-service, as the README starts it; the tests are its clients through WcfClientRegistry.
public class ConnectServiceFixture : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "ConnectService." + Guid.NewGuid().ToString("N"));
    public readonly string Delivered;
    private readonly ServiceHost _listener;

    public ConnectServiceFixture()
    {
        string build = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up parent folders until one holds Melbevia.Connect.Service. If none does,
        // GetDirectoryName reaches null and Path.Combine throws.
        while (!Directory.Exists(Path.Combine(build, "Melbevia.Connect.Service")))
        {
            build = Path.GetDirectoryName(build.TrimEnd(Path.DirectorySeparatorChar));
        }
        build = Path.Combine(build, "Melbevia.Connect.Service", "bin", "Debug");
        Directory.CreateDirectory(Folder);
        // Contains(".exe") rather than EndsWith also copies Melbevia.Connect.Service.exe.config,
        // which is rewritten next.
        foreach (string file in Directory.GetFiles(build).Where(f => f.EndsWith(".dll") || f.Contains(".exe")))
        {
            File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }
        string config = Path.Combine(Folder, "Melbevia.Connect.Service.exe.config");
        // The new ports match the client base address (18000) and the notification listener
        // (18002) set up below.
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"8000\"", "\"18000\"").Replace(":8002/", ":18002/"));
        Delivered = Path.Combine(Folder, "Delivered");

        // The listener opens before the service starts, on the 18002 port that the rewritten
        // config now names.
        _listener = new ServiceHost(typeof(StatusListener), new Uri("soap.udp://127.0.0.1:18002/Melbevia.Connect.INotificationServices"));
        _listener.AddServiceEndpoint(typeof(INotificationServices), new NotificationUdpBinding(), "");
        _listener.Open();

        // The service keeps running after this process returns. -l names the lock file that
        // Dispose reads, and -d sets the service's folder.
        ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:service.lock -d:" + Folder + " Melbevia.Connect.Service.exe");
        start.WorkingDirectory = Folder;
        start.UseShellExecute = false;
        // MONO_IOMAP=all makes Mono accept Windows-style separators and file-name case in paths.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        Process.Start(start).WaitForExit();

        WcfClientRegistry.Instance.BaseAddress = UriResolver.ResolveUri("http", "127.0.0.1", 18000);
        WcfClientRegistry.Instance.RegisterAssembly("Melbevia.Connect");
        // Polls GetSender every 500 ms. A CommunicationException while the service is still
        // starting counts as not ready.
        Wait(() => { try { return Configuration.GetSender() != null; } catch (CommunicationException) { return false; } });
    }

    public IConfigurationServices Configuration { get { return WcfClientRegistry.Instance.GetActivator<IConfigurationServices>().Proxy; } }
    public IPackageServices Packages { get { return WcfClientRegistry.Instance.GetActivator<IPackageServices>().Proxy; } }
    public IOperationServices Operations { get { return WcfClientRegistry.Instance.GetActivator<IOperationServices>().Proxy; } }

    public static void Wait(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            // After 60 s of false conditions, the assertion fails the waiting test.
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(60), "timed out");
            Thread.Sleep(500);
        }
    }

    public void Dispose()
    {
        WcfClientRegistry.ClearSingleton();
        _listener.Abort();
        string lockFile = Path.Combine(Folder, "service.lock");
        if (File.Exists(lockFile))
        {
            // mono-service stops the service on SIGTERM and removes its lock file when it has stopped.
            Process.Start("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            // Waiting for the lock file to go means the service has stopped before its folder is
            // deleted.
            Wait(() => !File.Exists(lockFile));
        }
        Directory.Delete(Folder, true);
    }
}

public class ConnectServiceTests : IClassFixture<ConnectServiceFixture>
{
    private readonly ConnectServiceFixture _service;

    public ConnectServiceTests(ConnectServiceFixture service)
    {
        _service = service;
    }

    // A sender, a file-copy destination and a package type to it, made through IConfigurationServices.
    private void Configure()
    {
        // The fixture outlives each test, so a second test finds "Drop" and reuses the first
        // test's configuration.
        if (_service.Configuration.GetPackageDestinationByName("Drop") != null)
        {
            return;
        }
        _service.Configuration.UpdateSender(new Sender("Store-0042", "Store 42"));
        ProtocolProvider fileCopy = _service.Configuration.GetProtocolProviders().Single(p => p.ProviderTypeName.Contains("LocalFileCopyProtocolProvider"));

        PackageDestination drop = new PackageDestination();
        drop.DestinationName = "Drop";
        // The trailing separator makes Uri treat Delivered as a folder, and AbsoluteUri yields a
        // file: URI.
        drop.Url = new Uri(_service.Delivered + Path.DirectorySeparatorChar).AbsoluteUri;
        drop.ProtocolTypeId = fileCopy.ProtocolTypeId;
        drop.ContactSchedule = "30 4 1-31 * *";
        // The returned destination id links the package type to Drop.
        int dropId = _service.Configuration.UpdatePackageDestination(drop);

        PackageType orders = new PackageType();
        orders.Name = "Orders";
        orders.Description = "Store orders";
        // The watched-folder test drops week.ord, which this filter matches.
        orders.FileNameFilter = "*.ord";
        orders.Destinations.Add(new PackageTypeDestination(dropId));
        _service.Configuration.UpdatePackageType(orders);
    }

    private PackageStatusType OutboundStatus(Guid packageId)
    {
        PackageInfoRequest request = new PackageInfoRequest();
        request.PackageId = packageId;
        // Each Single throws unless the request yields exactly one package with exactly one
        // destination.
        return _service.Packages.GetPackageInfo(request).Single().Destinations.Single().Status;
    }

    [Fact]
    public void DispatchedPackagesAndFileAreDeliveredOnContactNow()
    {
        Configure();
        Package[] packages = new Package[3];
        for (int i = 0; i < 3; i++)
        {
            packages[i] = new Package();
            packages[i].PackageId = Guid.NewGuid();
            packages[i].PackageTypeName = "Orders";
            // Packages 0 and 1 are messages and package 2 is a file, so delivery covers both
            // payload kinds.
            packages[i].PayloadTypeId = i < 2 ? PayloadType.Message : PayloadType.File;
        }
        packages[0].Payload = "<order>1</order>";
        packages[1].Payload = "<order>2</order>";
        packages[2].PayloadPath = Path.Combine(_service.Folder, "Outbound", "stock.csv");
        File.WriteAllText(packages[2].PayloadPath, "sku,qty\n1,5\n");
        foreach (Package package in packages)
        {
            Assert.True(_service.Packages.DispatchPackage(package));
            Assert.Equal(PackageStatusType.Pending, OutboundStatus(package.PackageId));
        }

        Assert.True(_service.Operations.ContactDestination("Drop"));

        ConnectServiceFixture.Wait(() => packages.All(p => OutboundStatus(p.PackageId) != PackageStatusType.Pending));
        // Messages arrive as <PackageId>.msg, while the file keeps its own name, stock.csv.
        Assert.Equal("<order>1</order>", File.ReadAllText(Path.Combine(_service.Delivered, packages[0].PackageId + ".msg")));
        Assert.Equal("<order>2</order>", File.ReadAllText(Path.Combine(_service.Delivered, packages[1].PackageId + ".msg")));
        Assert.Equal("sku,qty\n1,5\n", File.ReadAllText(Path.Combine(_service.Delivered, "stock.csv")));
        foreach (Package package in packages)
        {
            // The test expects Sending, not Delivered, for every package after the copy.
            Assert.Equal(PackageStatusType.Sending, OutboundStatus(package.PackageId));
        }
        StatusNotificationRequest broadcast;
        // Broadcasts for the other packages are discarded, and each TryTake waits up to 10 s for
        // the next one.
        do
        {
            Assert.True(StatusListener.Received.TryTake(out broadcast, 10000));
        }
        while (broadcast.PackageId != packages[2].PackageId);
        Assert.Equal("Drop", broadcast.DestinationName);
        Assert.Equal(PackageStatusType.Sending, broadcast.Status);
    }

    [Fact]
    public void FileDroppedInTheWatchedFolderIsDispatched()
    {
        Configure();
        // Adding a type with no filter and no destinations checks that week.ord still reaches
        // Drop, which only Orders routes to.
        PackageType noFilter = new PackageType();
        noFilter.Name = "Notes";
        noFilter.Description = "A type without a file filter";
        _service.Configuration.UpdatePackageType(noFilter);
        File.WriteAllText(Path.Combine(_service.Folder, "Watch", "week.ord"), "order of the week");

        // The service first moves the dropped file from Watch into Outbound.
        ConnectServiceFixture.Wait(() => File.Exists(Path.Combine(_service.Folder, "Outbound", "week.ord")));
        // Contact is requested on every poll, since a single contact may run before the watched
        // file's package is pending.
        ConnectServiceFixture.Wait(() => { _service.Operations.ContactDestination("Drop"); return File.Exists(Path.Combine(_service.Delivered, "week.ord")); });
        Assert.Equal("order of the week", File.ReadAllText(Path.Combine(_service.Delivered, "week.ord")));
    }
}
