-- Melbevia Connect: the RC* tables in SQL Server Compact form, as the SqlCe persistence classes use them.
-- Run each statement (they end with a semicolon) on a new database.
-- Status and *PurgableStatus columns hold Melbevia.Connect.PackageStatusType as int:
--   0 None/NotSet/NotDefined, 1 Unknown, 2 Pending/Dispatched/NotSent, 3 SendReady, 4 Sending, 5 Delivered,
--   6 New/Received/Inbound/ReceiveSucceeded, 7 Success, 8 Failure, 9 Failed, 10 Error, 11 UnexpectedError,
--   12 NotSupported, 13 NoPendingMessages, 14 RetrievalError, 15 ProcessingComplete, 16 ProcessingError,
--   17 StatusUpdateComplete, 18 ReadyForTransfer, 19 PartiallyReceived, 20 LastPartReceived, 21 SendNextChunk.
-- PayloadTypeId holds Melbevia.Connect.PayloadType as int: 0 Message, 1 File, 2 Xml, 3 URI.
CREATE TABLE [RCSender] (
    [id] int NOT NULL,
    [SenderId] nvarchar(255) NOT NULL,
    [Name] nvarchar(255) NOT NULL,
    [LastModifiedTimeStamp] datetime NOT NULL,
    CONSTRAINT [PK_RCSender] PRIMARY KEY ([id])
);
CREATE TABLE [RCProtocolProvider] (
    [ProtocolTypeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NULL,
    [ProviderTypeName] nvarchar(1000) NULL,
    [LastModifiedTimeStamp] datetime NULL
);
CREATE TABLE [RCPackageType] (
    [PackageTypeId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(255) NOT NULL,
    [Description] nvarchar(1000) NULL,
    [FileNameFilter] nvarchar(255) NULL,
    [InboundPurgableStatus] int NULL,
    [OutboundPurgableStatus] int NULL,
    [IsCompressionEnabled] bit NOT NULL,
    [FileSendChunkSleepMs] int NULL,
    [FileReceiveChunkSleepMs] int NULL,
    [Partition] nvarchar(255) NULL,
    [LastModifiedTimeStamp] datetime NULL
);
CREATE TABLE [RCPackageDestination] (
    [DestinationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DestinationName] nvarchar(255) NOT NULL,
    [Url] nvarchar(1000) NULL,
    [ProtocolTypeId] int NULL,
    [ContactCredentials] nvarchar(255) NULL,
    [ContactPassword] nvarchar(255) NULL,
    [ContactSchedule] nvarchar(1000) NULL,
    [CreationTimestamp] datetime NULL,
    [FirstContactTimestamp] datetime NULL,
    [LastContactTimestamp] datetime NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [UQ_RCPackageDestination_DestinationName] UNIQUE ([DestinationName])
);
CREATE TABLE [RCPackageTypeDestinations] (
    [PackageTypeId] int NOT NULL,
    [DestinationId] int NOT NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [PK_RCPackageTypeDestinations] PRIMARY KEY ([PackageTypeId], [DestinationId])
);
CREATE TABLE [RCPackageDestinationGroup] (
    [DestinationGroupId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DestinationGroupName] nvarchar(255) NOT NULL,
    [LastModifiedTimeStamp] datetime NULL
);
CREATE TABLE [RCPackageDestinationGroupDestinations] (
    [DestinationGroupId] int NOT NULL,
    [DestinationId] int NOT NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [PK_RCPackageDestinationGroupDestinations] PRIMARY KEY ([DestinationGroupId], [DestinationId])
);
CREATE TABLE [RCPackageOutbound] (
    [PackageId] uniqueidentifier NOT NULL,
    [PackageTypeId] int NULL,
    [PayloadTypeId] int NOT NULL,
    [Payload] ntext NULL,
    [PayloadPath] nvarchar(1000) NULL,
    [IsSystemPackage] bit NOT NULL,
    [DispatchTimeStamp] datetime NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [PK_RCPackageOutbound] PRIMARY KEY ([PackageId])
);
CREATE TABLE [RCPackageOutboundStatus] (
    [PackageId] uniqueidentifier NOT NULL,
    [DestinationId] int NOT NULL,
    [Status] int NOT NULL,
    [ReceiptId] uniqueidentifier NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [PK_RCPackageOutboundStatus] PRIMARY KEY ([PackageId], [DestinationId])
);
CREATE TABLE [RCPackageOutboundStatusHistory] (
    [PackageId] uniqueidentifier NOT NULL,
    [DestinationId] int NOT NULL,
    [Status] int NOT NULL,
    [MessageText] nvarchar(4000) NULL,
    [ReceiptId] uniqueidentifier NULL,
    [LastModifiedTimeStamp] datetime NULL
);
CREATE TABLE [RCPackageInbound] (
    [PackageId] uniqueidentifier NOT NULL,
    [SenderId] nvarchar(255) NOT NULL,
    [PackageTypeId] int NULL,
    [PayloadTypeId] int NOT NULL,
    [Payload] ntext NULL,
    [PayloadPath] nvarchar(1000) NULL,
    [ReceiptId] uniqueidentifier NULL,
    [Status] int NULL,
    [IsSystemPackage] bit NOT NULL,
    [RetryCount] int NULL,
    [IsCompressed] bit NOT NULL,
    [CompressedPayloadSize] int NOT NULL,
    [UncompressedPayloadSize] int NOT NULL,
    [DispatchTimeStamp] datetime NULL,
    [LastModifiedTimeStamp] datetime NULL,
    CONSTRAINT [PK_RCPackageInbound] PRIMARY KEY ([PackageId])
);
CREATE TABLE [RCPackageInboundStatusHistory] (
    [PackageId] uniqueidentifier NOT NULL,
    [Status] int NOT NULL,
    [MessageText] nvarchar(4000) NULL,
    [LastModifiedTimeStamp] datetime NULL
);
