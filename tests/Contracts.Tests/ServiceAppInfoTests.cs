/*
 * Checks that a ServiceAppInfo holding one child app and one child module comes back intact after
 * a DataContractSerializer write and read. The tree is sent inside a one-element array, because
 * the serializer is built for ServiceAppInfo[].
 */
using System.IO;
using System.Runtime.Serialization;
using Melbevia.Retail.IntegrationAgent.Contracts;
using Xunit;

public class ServiceAppInfoTests
{
    // The service-management client receives ServiceAppInfo through the DataContractSerializer.
    [Fact]
    public void ServiceAppInfoRoundTripsWithItsChildren()
    {
        var app = new ServiceAppInfo { ServiceAppName = "MelbeviaIntegrationAgent", VersionString = "2.0.7.0" };
        app.ServiceAppChildren.Add(new ServiceAppInfo { ServiceAppName = "CounterPointCore" });
        app.ServiceModuleChildren.Add(new ServiceModuleInfo { ServiceModuleName = "Updater" });

        // The serializer's root type must match what is written: the array holding the app, not
        // the app itself.
        var serializer = new DataContractSerializer(typeof(ServiceAppInfo[]));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, new[] { app });
        // Rewinds the stream after writing; reading from the end position would find no data.
        stream.Position = 0;
        var back = ((ServiceAppInfo[])serializer.ReadObject(stream))[0];

        Assert.Equal("MelbeviaIntegrationAgent", back.ServiceAppName);
        Assert.Equal("CounterPointCore", back.ServiceAppChildren[0].ServiceAppName);
        Assert.Equal("Updater", back.ServiceModuleChildren[0].ServiceModuleName);
        // Assert.Empty fails on null, so this also requires the child's own child list to be a
        // non-null, empty collection after reading.
        Assert.Empty(back.ServiceAppChildren[0].ServiceAppChildren);
    }
}
