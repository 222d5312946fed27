/*
 * Options of this Connect host, set from the application settings at start and kept in memory:
 * the package folders (relative paths resolve against the current directory), the purge ages and
 * schedule, and the folders watched for files to dispatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace Melbevia.Connect
{
    /// <summary>
    /// Every option is a read/write pair over a private field with no checks, so null paths, empty
    /// schedules and zero or negative day counts are all stored as given. The field initializers
    /// set the defaults only for objects built with new. DataContractSerializer does not run them
    /// when it reads an instance, so a member missing from the XML leaves its field null, false or
    /// 0.
    /// </summary>
    [DataContract]
    public class LocalConfigurationOptions
    {
        private string _inboundPackagePath = "Inbound";
        private string _outboundPackagePath = "Outbound";
        private string _temporaryPath = "Temp";
        private bool _inboundFoldersBySender = false;
        /// <summary>
        /// These are the ages, in days, for purging inbound, outbound and not-completed packages,
        /// with defaults of 3, 3 and 10.
        /// </summary>
        private int _inboundPurgeDays = 3;
        private int _outboundPurgeDays = 3;
        private int _notCompletedPurgeDays = 10;
        /// <summary>
        /// Kept as plain text: nothing here parses or validates it, so a malformed schedule only
        /// shows up where it is read.
        /// </summary>
        private string _purgeSchedule = "30 4 1-31 * *";
        /// <summary>
        /// Starts as an empty list, but the setter accepts null, so readers cannot assume a list is
        /// present.
        /// </summary>
        private List<FileSystemDispatch> _fileDispatchWatchList = new List<FileSystemDispatch>();

        [DataMember]
        public string InboundPackagePath
        {
            get { return this._inboundPackagePath; }
            set { this._inboundPackagePath = value; }
        }

        [DataMember]
        public string OutboundPackagePath
        {
            get { return this._outboundPackagePath; }
            set { this._outboundPackagePath = value; }
        }

        [DataMember]
        public string TemporaryPath
        {
            get { return this._temporaryPath; }
            set { this._temporaryPath = value; }
        }

        /// <summary>
        /// TemporaryPath as an absolute path.
        /// </summary>
        public string FullTemporaryPath
        {
            // Recomputed on every read against the process's current directory, so "Temp" under
            // C:\Svc gives C:\Svc\Temp, and an absolute path comes back normalized.
            // Path.GetFullPath throws if TemporaryPath is null or empty. It is not a DataMember,
            // so it is never serialized.
            get { return Path.GetFullPath(this._temporaryPath); }
        }

        [DataMember]
        public bool InboundFoldersBySender
        {
            get { return this._inboundFoldersBySender; }
            set { this._inboundFoldersBySender = value; }
        }

        [DataMember]
        public int InboundPurgeDays
        {
            get { return this._inboundPurgeDays; }
            set { this._inboundPurgeDays = value; }
        }

        [DataMember]
        public int OutboundPurgeDays
        {
            get { return this._outboundPurgeDays; }
            set { this._outboundPurgeDays = value; }
        }

        [DataMember]
        public int NotCompletedPurgeDays
        {
            get { return this._notCompletedPurgeDays; }
            set { this._notCompletedPurgeDays = value; }
        }

        [DataMember]
        public string PurgeSchedule
        {
            get { return this._purgeSchedule; }
            set { this._purgeSchedule = value; }
        }

        [DataMember]
        public List<FileSystemDispatch> FileDispatchWatchList
        {
            get { return this._fileDispatchWatchList; }
            set { this._fileDispatchWatchList = value; }
        }
    }
}
