using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Melbevia.Connect;
using Melbevia.Connect.Messages;
using Xunit;

public class ConnectModelTests
{
    private static Package NewPackage()
    {
        return new Package
        {
            PackageId = Guid.NewGuid(), SenderId = "STORE01", PackageTypeId = 4, PackageTypeName = "Sales",
            PayloadTypeId = PayloadType.File, Payload = "<Sale/>", PayloadPath = @"Outbound\sale.xml",
            ReceiptId = Guid.NewGuid(), Status = PackageStatusType.Pending, IsSystemPackage = true, RetryCount = 2,
            IsCompressed = true, IsCompressionRequested = true, CompressedPayloadSize = 10, UncompressedPayloadSize = 20,
            DispatchTimeStamp = DateTime.Now, LastModifiedTimeStamp = DateTime.Now
        };
    }

    private static void AssertSame(Package expected, Package actual)
    {
        foreach (var property in typeof(Package).GetProperties())
        {
            Assert.Equal(property.GetValue(expected), property.GetValue(actual));
        }
    }

    // A package travels to the local and remote WCF services as a data contract.
    [Fact]
    public void PackageRoundTripsThroughTheDataContractSerializer()
    {
        var package = NewPackage();
        var serializer = new DataContractSerializer(typeof(Package));
        var stream = new MemoryStream();
        serializer.WriteObject(stream, package);
        stream.Position = 0;

        AssertSame(package, (Package)serializer.ReadObject(stream));
    }

    // B: the agent hands a package to a service application in another AppDomain.
    [Fact]
    public void PackageCrossesAnAppDomainBoundary()
    {
        var package = NewPackage();
        var formatter = new BinaryFormatter();
        var stream = new MemoryStream();
        formatter.Serialize(stream, package);
        stream.Position = 0;

        AssertSame(package, (Package)formatter.Deserialize(stream));
    }

    // An acknowledgement travels as a system package payload and picks its processor.
    [Fact]
    public void SystemMessageReadsBackAsItsOwnType()
    {
        var message = new MessagePackageStatus { PackageId = Guid.NewGuid(), Status = PackageStatusType.Success, Message = "done" };

        var back = Assert.IsType<MessagePackageStatus>(MessageBase.Desserialize(message.Serialize()));

        Assert.Equal(message.PackageId, back.PackageId);
        Assert.Equal(PackageStatusType.Success, back.Status);
        Assert.Equal("done", back.Message);
        Assert.Equal(typeof(IPackageProcessorPackageStatus), back.ProcessorType);
    }

    // A file notification names the file to fetch and the download processor.
    [Fact]
    public void FileToDownloadMessageReadsBack()
    {
        var message = new MessageFileToDownload { PackageId = Guid.NewGuid(), FileName = "a.zip", FileTypeName = "Update", IsCompressed = true, FileRetrievalPath = "Outbound/a.zip" };

        var back = Assert.IsType<MessageFileToDownload>(MessageBase.Desserialize(message.Serialize()));

        Assert.Equal("Outbound/a.zip", back.FileRetrievalPath);
        Assert.True(back.IsCompressed);
        Assert.Equal(typeof(IPackageProcessorFileToDownload), back.ProcessorType);
    }

    // B/C/E: the status a writer stores is the status its reader looks for.
    [Fact]
    public void WritersAndReadersOfAStatusAgree()
    {
        // received (SqlCe: Received, Sql: Inbound, contact manager: ReceiveSucceeded, updater: Queued) -> agent polls New
        Assert.Equal(PackageStatusType.New, PackageStatusType.Received);
        Assert.Equal(PackageStatusType.New, PackageStatusType.Inbound);
        Assert.Equal(PackageStatusType.New, PackageStatusType.ReceiveSucceeded);
        Assert.Equal((int)PackageStatusType.New, (int)ReceiptResponseStatus.Queued);
        // dispatched (Sql: Dispatched, SqlCe: NotSent) -> contact manager sends Pending
        Assert.Equal(PackageStatusType.Pending, PackageStatusType.Dispatched);
        Assert.Equal(PackageStatusType.Pending, PackageStatusType.NotSent);
        // an acknowledged package is no longer handed out
        Assert.NotEqual(PackageStatusType.New, PackageStatusType.Success);
        Assert.NotEqual(PackageStatusType.New, PackageStatusType.Failure);
    }

    // A package the destination accepted is not sent again; one it did not answer is.
    [Fact]
    public void DestinationAnswerDecidesWhetherAPackageIsSentAgain()
    {
        Assert.Equal(PackageStatusType.Delivered, Package.TranslateDestinationStatus(PackageStatusType.Pending, PackageStatusType.Success));
        Assert.Equal(PackageStatusType.Pending, Package.TranslateDestinationStatus(PackageStatusType.Pending, PackageStatusType.Unknown));
        Assert.Equal(PackageStatusType.Error, Package.TranslateDestinationStatus(PackageStatusType.Pending, PackageStatusType.Error));
    }

    // The remote host encrypts the session keys with the sender's public key; the sender restores them.
    [Fact]
    public void SessionKeysAreRestoredWithTheSendersKeyPair()
    {
        var info = new SessionInfo();
        using (var sender = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = SessionInfo.KeyContainerName }))
        using (var host = new RSACryptoServiceProvider())
        {
            host.ImportParameters(sender.ExportParameters(false));
            info.EncryptedKey = host.Encrypt(new byte[] { 1, 2, 3 }, true);
            info.EncryptedIV = host.Encrypt(new byte[] { 4, 5 }, true);
        }

        info.DecryptKeys();

        Assert.Equal(new byte[] { 1, 2, 3 }, info.Key);
        Assert.Equal(new byte[] { 4, 5 }, info.IV);
    }
}
