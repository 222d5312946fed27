/*
 * Finds log files in one directory, starts a LogFile reader for each, and watches the directory
 * for newly created files, which get readers of their own. Every message a reader raises is cached
 * in a list sorted by message key and trimmed to a maximum size. The message's module, thread, web
 * service and application values are recorded for the Available lists, and the message is
 * forwarded to LogMessageNotifyEvent subscribers if it passes the current filters. While a
 * refresh-all is pending, forwarding is held back, and the matching cached messages are replayed
 * in key order once every reader finishes its reading pass or a filter changes. Begin and end
 * reading events from all readers are counted, so BeginRefreshEvent fires when the first reader
 * starts and EndRefreshEvent fires when the count drops back to zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Melbevia.Platform.Logging.LogViewer
{
    /// <summary>
    /// Carries a single LogMsg to LogMsgEventHandler handlers; LogFile readers use it to report
    /// messages, and LogManager uses it to forward them.
    /// </summary>
    public class LogMsgEventArgs : EventArgs
    {
        private LogMsg m_LogMsg;

        public LogMsgEventArgs(LogMsg msg)
        {
            m_LogMsg = msg;
        }

        public LogMsg Message
        {
            get { return m_LogMsg; }
        }
    }

    /// <summary>
    /// Handles locating log files, filtering application objects and
    /// abstracting presentation.
    /// </summary>
    public class LogManager: BaseLoggingClass
    {
        /// <summary>
        /// Default capacity of list of continously streamed log messages.
        /// </summary>
        private const int DEFAULT_CAPACITY = 20000;

        #region Event defintions

        /// <summary>
        /// Indicates when there's a new logging message tracked by one of the
        /// underlining logging files.
        /// </summary>
        public event LogMsgEventHandler LogMessageNotifyEvent;

        /// <summary>
        /// Indicates that the refresh operation is starting. This is an small indicator
        /// to mark the beginning of the refresh process.
        /// </summary>
        public event EventHandler BeginRefreshEvent;

        /// <summary>
        /// Indicates that the refresh operation is completing.
        /// </summary>
        public event EventHandler EndRefreshEvent;

        /// <summary>
        /// Indicates that the refresh operation is starting from clean state.
        /// </summary>
        public event EventHandler RefreshAllEvent;


        #endregion Event declarations

        #region Private members

        /// <summary>
        /// Keeps Startup and Shutdown from running twice; the watcher callback also checks it, so
        /// files created after Shutdown begins are ignored.
        /// </summary>
        private bool m_Running;
        private string m_LogFilePath;
        private string m_FileSearchPattern;
        private string m_NewFileSearchPattern;
        /// <summary>
        /// Maps each lower-cased full path (invariant culture) to its LogFile, so paths differing
        /// only in case share one entry; it is locked while readers are started, stopped or added
        /// from the watcher thread.
        /// </summary>
        private Hashtable m_LogFiles;
        /// <summary>
        /// Number of readers currently inside a reading pass; it is reset to zero by FindLogFiles.
        /// </summary>
        private int m_ReadingEventCount;
        private FileSystemWatcher m_NewFileWatcher;
        /// <summary>
        /// Keyed by LogMsg.Key, so index 0 always holds the smallest key and Values enumerate in
        /// key order during replay.
        /// </summary>
        private SortedList m_LogMessages;
        /// <summary>
        /// Any negative value disables trimming in AddLogMessage; Startup gives only -1 the larger
        /// 60000 capacity.
        /// </summary>
        private int m_MaximumMessages;
        /// <summary>
        /// While true, OnLogMessageNotifyEvent forwards nothing; messages are still cached and
        /// replayed later.
        /// </summary>
        private bool m_DoingRefreshAll;

        /// <summary>
        /// These Hashtables are used as sets: only the keys matter and every value is null.
        /// </summary>
        private Hashtable m_AvailableModules;
        private Hashtable m_AvailableThreadIds;
        private Hashtable m_AvailableWebServices;
        private Hashtable m_AvailableApplications;

        /// <summary>
        /// An empty string means the matching filter is off.
        /// </summary>
        private string m_FilterModule;
        private string m_FilterSeverity;
        /// <summary>
        /// Derived from m_FilterSeverity by the FilterSeverity setter; SeverityType.Unknown
        /// switches the severity filter off.
        /// </summary>
        private SeverityType m_FilterSeverityType;
        private bool m_FilterSeverityAndAbove;
        private string m_FilterType;
        private string m_FilterThreadId;
        private string m_FilterWebService;
        private string m_FilterUIEvent;
        private DateTime m_FilterFromDate;
        private DateTime m_FilterToDate;
        private string m_FilterApplication;
        private bool m_FilterFromDateActive;
        private bool m_FilterToDateActive;

        /// <summary>
        /// These literals are both offered through AvailableTypes and AvailableSeverity and
        /// compared against the filter strings, so callers must pass exactly these values.
        /// </summary>
        private string m_LitTypeMsg = "Msg";
        private string m_LitTypeWeb = "Web";
        private string m_LitTypeUI = "UI";
        private string m_LitSeverityInfo = "Info";
        private string m_LitSeverityWarn = "Warning";
        private string m_LitSeverityError = "Error";
        private string m_LitSeverityDebug = "Debug";
        private string m_LitSeverityFatal = "Fatal";

        #endregion Private members

        /// <summary>
        /// Existing files are matched with "*.log.*", while the watcher looks for new files with
        /// "*.log". The cap is 1000 messages, but the list capacity starts at DEFAULT_CAPACITY.
        /// </summary>
        public LogManager()
        {
            m_Running = false;
            m_LogFilePath = "";
            m_FileSearchPattern = "*.log.*";
            m_NewFileSearchPattern = "*.log";
            m_LogFiles = new Hashtable();
            m_LogMessages = new SortedList(DEFAULT_CAPACITY);
            m_MaximumMessages = 1000;
            m_AvailableModules = new Hashtable();
            m_AvailableThreadIds = new Hashtable();
            m_AvailableWebServices = new Hashtable();
            m_AvailableApplications = new Hashtable();
            m_FilterModule = "";
            m_FilterSeverity = "";
            m_FilterType = "";
            m_FilterThreadId = "";
            m_FilterWebService = "";
            m_FilterUIEvent = "";
            m_FilterApplication = "";
            m_FilterFromDateActive = false;
            m_FilterToDateActive = false;
        }

        /// <summary>
        /// The order of these steps matters: clear the cache and value sets, size the list, raise
        /// the refresh-all, locate the files, and only then start the readers. Any exception other
        /// than a missing directory propagates out of FindLogFiles to the caller.
        /// </summary>
        public void Startup()
        {
            if (!m_Running)
            {
                m_Running = true;
                ClearInternalCollections();
                if (m_MaximumMessages == -1)
                {
                    // For other settings the capacity is the larger of the cap and 20000: a cap of
                    // 1000 gives 20000, and a cap of 50000 gives 50000.
                    m_LogMessages.Capacity = 60000;
                }
                else
                {
                    m_LogMessages.Capacity = m_MaximumMessages > DEFAULT_CAPACITY ? m_MaximumMessages : DEFAULT_CAPACITY;
                }
                // Raising this before any reader starts sets m_DoingRefreshAll, so messages from
                // the initial pass are cached rather than forwarded one by one. They are replayed
                // once when the reading count returns to zero.
                OnRefreshAllEvent();
                FindLogFiles();
                // The lock is needed because the watcher's Created handler can add and start
                // readers on another thread.
                lock (m_LogFiles)
                {
                    foreach (LogFile logFile in m_LogFiles.Values)
                    {
                        logFile.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Turns off the watcher first, so no reader is added while the others are being stopped.
        /// It then stops every reader and blocks the calling thread, polling once a second until
        /// none reports IsAlive. The cached messages are kept until the next Startup.
        /// </summary>
        public void Shutdown()
        {
            if (m_Running)
            {
                m_Running = false;
                if (m_NewFileWatcher != null)
                {
                    // Raising of events is turned off before Dispose so that no further Created
                    // callbacks arrive.
                    m_NewFileWatcher.EnableRaisingEvents = false;
                    m_NewFileWatcher.Dispose();
                }
                m_NewFileWatcher = null;
                lock (m_LogFiles)
                {
                    foreach (LogFile logFile in m_LogFiles.Values)
                    {
                        logFile.Stop();
                    }
                }

                // Wait until all the log file readers have finished.
                bool stillAlive = true;
                while (stillAlive)
                {
                    stillAlive = false;
                    foreach (LogFile logFile in m_LogFiles.Values)
                    {
                        if (logFile.IsAlive)
                        {
                            stillAlive = true;
                        }
                    }
                    if (stillAlive)
                    {
                        Thread.Sleep(1000);
                    }
                }
                m_LogFiles.Clear();
            }
        }

        #region Properties

        public string LogFilePath
        {
            get { return m_LogFilePath; }
            set { m_LogFilePath = value; }
        }

        public bool Running
        {
            get { return m_Running; }
        }

        /// <summary>
        /// Counts every cached message, whether or not it passes the current filters, and still
        /// reports them after Shutdown.
        /// </summary>
        public int CachedMessageCount
        {
            get
            {
                if (m_LogMessages != null)
                {
                    return m_LogMessages.Count;
                }
                return 0;
            }
        }

        public int MaximumMessages
        {
            get { return m_MaximumMessages; }
            // While running, a new cap takes effect through a full restart, which clears the cache
            // and rereads every file. When stopped, the value is only stored and applies at the
            // next Startup.
            set
            {
                m_MaximumMessages = value;
                if (m_Running)
                {
                    Shutdown();
                    Startup();
                }
            }
        }

        public string FileSearchPattern
        {
            get { return m_FileSearchPattern; }
            set { m_FileSearchPattern = value; }
        }

        public string NewFileSearchPattern
        {
            get { return m_NewFileSearchPattern; }
            set { m_NewFileSearchPattern = value; }
        }

        /// <summary>
        /// Copies the keys into a new array, so callers get a snapshot; its order is Hashtable
        /// order, with no particular sorting.
        /// </summary>
        public string[] AvailableModules
        {
            get
            {
                string[] results = (string[])Array.CreateInstance(typeof(string), m_AvailableModules.Keys.Count);
                m_AvailableModules.Keys.CopyTo(results, 0);
                return results;
            }
        }

        public string[] AvailableWebServices
        {
            get
            {
                string[] results = (string[])Array.CreateInstance(typeof(string), m_AvailableWebServices.Keys.Count);
                m_AvailableWebServices.Keys.CopyTo(results, 0);
                return results;
            }
        }

        public string[] AvailableThreadIds
        {
            get
            {
                string[] results = new string[m_AvailableThreadIds.Keys.Count];
                m_AvailableThreadIds.Keys.CopyTo(results, 0);
                return results;
            }
        }

        /// <summary>
        /// Listed from Debug up to Fatal; these are the strings FilterSeverity recognises.
        /// </summary>
        public string[] AvailableSeverity
        {
            get
            {
                return new string[] { m_LitSeverityDebug, m_LitSeverityInfo, m_LitSeverityWarn, m_LitSeverityError, m_LitSeverityFatal };
            }
        }

        public string[] AvailableTypes
        {
            get
            {
                return new string[] { m_LitTypeMsg, m_LitTypeWeb, m_LitTypeUI };
            }
        }

        /// <summary>
        /// FilterUIEvent is compared with UIEventAction.ToString(), so these enum names are the
        /// values that can match.
        /// </summary>
        public string[] AvailableUIEvents
        {
            get { return Enum.GetNames(typeof(EventCaptureEventType)); }
        }

        /// <summary>
        /// Unlike the other Available lists, this one is sorted with the default string comparer
        /// before it is returned.
        /// </summary>
        public string[] AvailableApplications
        {
            get
            {
                string[] results = (string[])Array.CreateInstance(typeof(string), m_AvailableApplications.Keys.Count);
                m_AvailableApplications.Keys.CopyTo(results, 0);
                return results.OrderBy(name => name).ToArray();
            }
        }

        /// <summary>
        /// Like every filter setter below, this immediately replays the whole cache through
        /// ApplyFilters, so changing several filters causes several replays.
        /// </summary>
        public string FilterModule
        {
            get { return m_FilterModule; }
            set
            {
                m_FilterModule = value;
                ApplyFilters();
            }
        }

        public string FilterWebService
        {
            get { return m_FilterWebService; }
            set
            {
                m_FilterWebService = value;
                ApplyFilters();
            }
        }

        public string FilterThreadId
        {
            get { return m_FilterThreadId; }
            set
            {
                m_FilterThreadId = value;
                ApplyFilters();
            }
        }

        /// <summary>
        /// Maps the display literal to a SeverityType, for example "Warning" to
        /// SeverityType.Warning. Any other string, including "", gives Unknown, which turns the
        /// severity filter off.
        /// </summary>
        public string FilterSeverity
        {
            get { return m_FilterSeverity; }
            set
            {
                m_FilterSeverity = value;
                if (value == m_LitSeverityInfo)
                {
                    m_FilterSeverityType = SeverityType.Info;
                }
                else if (value == m_LitSeverityError)
                {
                    m_FilterSeverityType = SeverityType.Error;
                }
                else if (value == m_LitSeverityWarn)
                {
                    m_FilterSeverityType = SeverityType.Warning;
                }
                else if (value == m_LitSeverityDebug)
                {
                    m_FilterSeverityType = SeverityType.Debug;
                }
                else if (value == m_LitSeverityFatal)
                {
                    m_FilterSeverityType = SeverityType.Fatal;
                }
                else
                {
                    m_FilterSeverityType = SeverityType.Unknown;
                }
                ApplyFilters();
            }
        }

        /// <summary>
        /// Matters only while a severity is selected. When true, messages whose Severity is greater
        /// than or equal to the chosen one pass, which relies on the enum's ordering.
        /// </summary>
        public bool FilterSeverityAndAbove
        {
            get { return m_FilterSeverityAndAbove; }
            set
            {
                m_FilterSeverityAndAbove = value;
                ApplyFilters();
            }
        }

        public string FilterType
        {
            get { return m_FilterType; }
            set
            {
                m_FilterType = value;
                ApplyFilters();
            }
        }

        public string FilterUIEvent
        {
            get { return m_FilterUIEvent; }
            set
            {
                m_FilterUIEvent = value;
                ApplyFilters();
            }
        }

        /// <summary>
        /// Assigning a date also activates the bound; setting FilterFromDateActive to false turns
        /// it off again without clearing the date.
        /// </summary>
        public DateTime FilterFromDate
        {
            get { return m_FilterFromDate; }
            set
            {
                m_FilterFromDate = value;
                m_FilterFromDateActive = true;
                ApplyFilters();
            }
        }

        public bool FilterFromDateActive
        {
            get { return m_FilterFromDateActive; }
            set
            {
                m_FilterFromDateActive = value;
                ApplyFilters();
            }
        }

        /// <summary>
        /// This bound is inclusive: a message whose EventTime equals it still passes.
        /// </summary>
        public DateTime FilterToDate
        {
            get { return m_FilterToDate; }
            set
            {
                m_FilterToDate = value;
                m_FilterToDateActive = true;
                ApplyFilters();
            }
        }

        public bool FilterToDateActive
        {
            get { return m_FilterToDateActive; }
            set
            {
                m_FilterToDateActive = value;
                ApplyFilters();
            }
        }

        public string FilterApplicationName
        {
            get { return m_FilterApplication; }
            set
            {
                m_FilterApplication = value;
                ApplyFilters();
            }
        }

        /// <summary>
        /// Exposes the type literals so callers can set FilterType to a value ApplyFiltersToMessage
        /// recognises.
        /// </summary>
        public string LiteralTypeMsg
        {
            get { return m_LitTypeMsg; }
        }

        public string LiteralTypeWeb
        {
            get { return m_LitTypeWeb; }
        }

        public string LiteralTypeUI
        {
            get { return m_LitTypeUI; }
        }

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Rebuilds the reader map from the files that currently match m_FileSearchPattern, then
        /// creates a watcher for files created later. If the directory does not exist, the
        /// exception text goes to LastResult and no watcher is created, which is why Shutdown
        /// checks m_NewFileWatcher for null.
        /// </summary>
        private void FindLogFiles()
        {
            try
            {
                m_LogFiles.Clear();
                DirectoryInfo dirInfo = new DirectoryInfo(m_LogFilePath);
                m_ReadingEventCount = 0;
                if (dirInfo != null)
                {
                    FileSystemInfo[] files = dirInfo.GetFileSystemInfos(m_FileSearchPattern);
                    if (files != null)
                    {
                        foreach (FileSystemInfo fileInfo in files)
                        {
                            AddFileToProcess(fileInfo);
                        }
                    }

                    // The watcher only reports Created events for names matching
                    // m_NewFileSearchPattern, which can differ from the pattern used for the
                    // initial scan.
                    m_NewFileWatcher = new FileSystemWatcher(m_LogFilePath, m_NewFileSearchPattern);
                    m_NewFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Attributes | NotifyFilters.CreationTime;
                    m_NewFileWatcher.Created += new FileSystemEventHandler(OnFileSystemWatcherCreateEvent);
                    m_NewFileWatcher.EnableRaisingEvents = true;
                }
            }
            catch (DirectoryNotFoundException dirExcep)
            {
                LastResult = "DirectoryNotFoundException: " + dirExcep.Message;
            }
        }

        /// <summary>
        /// Builds a reader and attaches its three event handlers before registering it under its
        /// lower-cased full path. A path already in the map is not stored again, and a null
        /// argument returns null.
        /// </summary>
        private LogFile AddFileToProcess(FileSystemInfo file)
        {
            if (file != null)
            {
                FileInfo fileInfo = new FileInfo(file.FullName);
                LogFile logFile = new LogFile(fileInfo);
                logFile.NewMessageEvent += new LogMsgEventHandler(OnNewLogMessageEvent);
                logFile.BeginReadingEvent += new EventHandler(OnBeginReadingEvent);
                logFile.EndReadingEvent += new EventHandler(OnEndReadingEvent);
                if (!m_LogFiles.ContainsKey(file.FullName.ToLower(CultureInfo.InvariantCulture)))
                {
                    m_LogFiles.Add(file.FullName.ToLower(CultureInfo.InvariantCulture), logFile);
                }
                return logFile;
            }
            return null;
        }

        /// <summary>
        /// Runs on a FileSystemWatcher thread. It builds the key the same way AddFileToProcess
        /// does, from the directory plus the event's relative name, and starts the reader right
        /// away, because Startup's start loop has already run.
        /// </summary>
        private void OnFileSystemWatcherCreateEvent(object sender, FileSystemEventArgs e)
        {
            lock (m_LogFiles)
            {
                if (m_Running && !m_LogFiles.ContainsKey(Path.Combine(m_LogFilePath, e.Name).ToLower(CultureInfo.InvariantCulture)))
                {
                    LogFile logFile = AddFileToProcess(new FileInfo(Path.Combine(m_LogFilePath, e.Name)));
                    if (logFile != null)
                    {
                        logFile.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Synchronized locks on this, which serialises message handling coming from all reader
        /// threads. Each message is cached and recorded for the Available lists before being
        /// filtered, so filtered-out messages still appear there.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnNewLogMessageEvent(object sender, LogMsgEventArgs args)
        {
            if (args != null)
            {
                AddLogMessage(args.Message);
                UpdateFilteringCollections(args.Message);
                if (ApplyFiltersToMessage(args.Message))
                {
                    OnLogMessageNotifyEvent(args.Message);
                }
            }
        }

        /// <summary>
        /// Returns silently when there are no subscribers, while a refresh-all is pending, or when
        /// the message is null.
        /// </summary>
        private void OnLogMessageNotifyEvent(LogMsg msg)
        {
            if (LogMessageNotifyEvent != null && !m_DoingRefreshAll && msg != null)
            {
                LogMsgEventArgs args = new LogMsgEventArgs(msg);
                LogMessageNotifyEvent(this, args);
            }
        }

        /// <summary>
        /// Only the reader that raises the count from zero triggers BeginRefreshEvent; for example,
        /// three readers starting give one event and a count of 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnBeginReadingEvent(object sender, EventArgs args)
        {
            if (m_ReadingEventCount == 0 && BeginRefreshEvent != null)
            {
                EventArgs e = new EventArgs();
                BeginRefreshEvent(this, e);
            }
            Interlocked.Increment(ref m_ReadingEventCount);
        }

        /// <summary>
        /// When the count reaches zero, the pending refresh-all flag is cleared before the replay,
        /// because OnLogMessageNotifyEvent drops every message while the flag is set.
        /// EndRefreshEvent fires after the replay. With a count of 3, only the third end event
        /// triggers the replay and EndRefreshEvent.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnEndReadingEvent(object sender, EventArgs args)
        {
            EventArgs e;
            lock (this)
            {
                Interlocked.Decrement(ref m_ReadingEventCount);
                if (m_ReadingEventCount <= 0)
                {
                    // Clamps the count back to zero if more end events than begin events arrive,
                    // so the next begin event still fires BeginRefreshEvent.
                    Interlocked.Exchange(ref m_ReadingEventCount, 0);
                    if (m_DoingRefreshAll)
                    {
                        m_DoingRefreshAll = false;
                        ResendCachedMessages();
                    }
                    if (EndRefreshEvent != null)
                    {
                        e = new EventArgs();
                        EndRefreshEvent(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// A duplicate key keeps the first message. When the count goes above the cap, the entry
        /// with the smallest key is dropped; with a cap of 1000, the 1001st distinct message brings
        /// the count back to 1000. If the new message itself has the smallest key, it is the one
        /// removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AddLogMessage(LogMsg msg)
        {
            lock (m_LogMessages)
            {
                if (!m_LogMessages.ContainsKey(msg.Key))
                {
                    m_LogMessages.Add(msg.Key, msg);
                }
                if (m_MaximumMessages >= 0 && m_LogMessages.Count > m_MaximumMessages)
                {
                    m_LogMessages.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Sets the flag before raising RefreshAllEvent, so forwarding is already held back when
        /// subscribers see the event.
        /// </summary>
        private void OnRefreshAllEvent()
        {
            m_DoingRefreshAll = true;
            if (RefreshAllEvent != null)
            {
                EventArgs e = new EventArgs();
                RefreshAllEvent(this, e);
            }
        }

        /// <summary>
        /// Records each distinct value for the Available properties. Modules are stored as
        /// LogName.ToString(), and web services are recorded only for LogWebMsg instances.
        /// </summary>
        private void UpdateFilteringCollections(LogMsg msg)
        {
            if (!m_AvailableModules.ContainsKey(msg.LogName.ToString()))
            {
                m_AvailableModules.Add(msg.LogName.ToString(), null);
            }
            if (!m_AvailableThreadIds.ContainsKey(msg.ThreadId))
            {
                m_AvailableThreadIds.Add(msg.ThreadId, null);
            }
            if (msg is LogWebMsg && !m_AvailableWebServices.ContainsKey(((LogWebMsg)msg).ServiceName))
            {
                m_AvailableWebServices.Add(((LogWebMsg)msg).ServiceName, null);
            }
            if (!m_AvailableApplications.ContainsKey(msg.ApplicationName))
            {
                m_AvailableApplications.Add(msg.ApplicationName, null);
            }
        }

        /// <summary>
        /// Called only from Startup; Shutdown leaves these collections filled.
        /// </summary>
        private void ClearInternalCollections()
        {
            m_LogMessages.Clear();
            m_AvailableModules.Clear();
            m_AvailableThreadIds.Clear();
            m_AvailableWebServices.Clear();
            m_AvailableApplications.Clear();
        }

        /// <summary>
        /// Performs a complete, synchronous replay on the caller's thread: raise refresh-all, raise
        /// begin, clear the flag, resend the matching cached messages, then raise end. It runs even
        /// when the manager is stopped, replaying whatever is still cached.
        /// </summary>
        private void ApplyFilters()
        {
            OnRefreshAllEvent();
            if (BeginRefreshEvent != null)
            {
                EventArgs beginArgs = new EventArgs();
                BeginRefreshEvent(this, beginArgs);
            }
            // The flag must be cleared before the replay; otherwise every resent message would be
            // suppressed.
            m_DoingRefreshAll = false;
            ResendCachedMessages();
            if (EndRefreshEvent != null)
            {
                EventArgs endArgs = new EventArgs();
                EndRefreshEvent(this, endArgs);
                m_DoingRefreshAll = false;
            }
        }

        /// <summary>
        /// Returns true only when every active filter passes, stopping at the first one that fails.
        /// The web service and UI event filters are checked only when FilterType is set to the
        /// matching literal, so FilterWebService alone has no effect. For example, with FilterType
        /// "Web" and FilterWebService "A", a LogTextMsg fails, and so does a LogWebMsg with
        /// ServiceName "B".
        /// </summary>
        private bool ApplyFiltersToMessage(LogMsg msg)
        {
            if (m_FilterType.Length > 0)
            {
                // The "Msg" literal selects LogTextMsg instances.
                if (m_FilterType == m_LitTypeMsg && !(msg is LogTextMsg))
                {
                    return false;
                }
                if (m_FilterType == m_LitTypeWeb)
                {
                    if (!(msg is LogWebMsg))
                    {
                        return false;
                    }
                    if (m_FilterWebService.Length > 0 && ((LogWebMsg)msg).ServiceName.ToString() != m_FilterWebService)
                    {
                        return false;
                    }
                }
                if (m_FilterType == m_LitTypeUI)
                {
                    if (!(msg is LogUIMsg))
                    {
                        return false;
                    }
                    if (m_FilterUIEvent.Length > 0 && ((LogUIMsg)msg).UIEventAction.ToString() != m_FilterUIEvent)
                    {
                        return false;
                    }
                }
            }
            // Without "and above", only an exact severity match passes; with it, any lower
            // severity is rejected.
            if (m_FilterSeverityType != SeverityType.Unknown)
            {
                if (!m_FilterSeverityAndAbove)
                {
                    if (msg.Severity != m_FilterSeverityType)
                    {
                        return false;
                    }
                }
                else if (msg.Severity < m_FilterSeverityType)
                {
                    return false;
                }
            }
            if (m_FilterModule.Length > 0 && msg.LogName.ToString() != m_FilterModule)
            {
                return false;
            }
            // The thread id is compared with Equals against the filter string.
            if (m_FilterThreadId != "" && !msg.ThreadId.Equals(m_FilterThreadId))
            {
                return false;
            }
            // Both date bounds are inclusive: only messages strictly before the from date or
            // strictly after the to date are rejected.
            if (m_FilterFromDateActive && msg.EventTime < m_FilterFromDate)
            {
                return false;
            }
            if (m_FilterToDateActive && msg.EventTime > m_FilterToDate)
            {
                return false;
            }
            if (m_FilterApplication.Length > 0 && msg.ApplicationName != m_FilterApplication)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the cache in key order while holding the lock on m_LogMessages. AddLogMessage
        /// calls from reader threads therefore wait until the replay ends, and subscriber handlers
        /// run while that lock is held.
        /// </summary>
        private void ResendCachedMessages()
        {
            lock (m_LogMessages)
            {
                foreach (LogMsg msg in m_LogMessages.Values)
                {
                    if (ApplyFiltersToMessage(msg))
                    {
                        OnLogMessageNotifyEvent(msg);
                    }
                }
            }
        }

        #endregion Private methods
    }
}
