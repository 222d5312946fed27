using System;
using System.Text;
using System.Threading;
using System.Drawing;


namespace Melbevia.Platform.Logging.LogViewer
{
    #region Base Classes
    /// <summary>
    /// Base class for the different types of log message objects
    /// </summary>
    public abstract class LogMsg
    {
        private const string SEVERITY_DEBUG = "DEBUG";
        private const string SEVERITY_INFO = "INFO";
        private const string SEVERITY_WARNING = "WARN";
        private const string SEVERITY_ERROR = "ERROR";
        private const string SEVERITY_FATAL = "FATAL";
        private DateTime m_DateTime;
        private SeverityType m_Severity;
        private string m_ThreadId;
        private string m_LogName;
        private int m_MessageId;
        private string m_SourceLogFile;
        private int m_VersionDetected;
        private string m_ApplicationName;
        private static Int32 s_MessageNumber;     // Keep track of the number of log messages created using this code
        /// <summary>
        /// Class Constructor
        /// </summary>
        protected LogMsg()
        {
            m_Severity = SeverityType.Unknown;
            m_ThreadId = "";
            m_LogName = "";
            m_SourceLogFile = "";
            m_VersionDetected = 0;
            m_MessageId = GetNextMessageNumber();
        }
        #region Public Properties
        /// <summary>
        /// The log event time
        /// </summary>
        public DateTime EventTime
        {
            get { return m_DateTime; }
            set { m_DateTime = value; }
        }
        /// <summary>
        /// The log event string in the format YYYY-MM-DD hh:mm:ss.fffff
        /// </summary>
        public string EventTimeString
        {
            get { return m_DateTime.ToString("yyyy-MM-dd HH:mm:ss.fffff"); }
        }

        /// <summary>
        /// The severity of the log message
        /// </summary>
        public SeverityType Severity
        {
            get { return m_Severity; }
            set { m_Severity = value; }
        }
        /// <summary>
        /// The log message thread id
        /// </summary>
        public string ThreadId
        {
            get { return m_ThreadId; }
            set { m_ThreadId = value; }
        }
        /// <summary>
        /// The log message LogName string
        /// </summary>
        public string LogName
        {
            get { return m_LogName; }
            set { m_LogName = value; }
        }
        /// <summary>
        /// The source log file name of the log message
        /// </summary>
        public string SourceLogFile
        {
            get { return m_SourceLogFile; }
            set 
            { 
                m_SourceLogFile = value;

                int extPos = m_SourceLogFile.ToLower().LastIndexOf(".log");
                if (extPos != -1)
                {
                    m_ApplicationName = m_SourceLogFile.Substring(0, extPos);
                }
                else
                {
                    m_ApplicationName = string.Empty;
                }
            }
        }
        /// <summary>
        /// The application name, derived from the versioned log file's extracted application name.
        /// </summary>
        public string ApplicationName
        {
            get { return m_ApplicationName; }
            set { m_ApplicationName = value; }
        }
        /// <summary>
        /// The version indicator of the log messages source log file
        /// </summary>
        public int VersionDetected
        {
            get { return m_VersionDetected; }
            set { m_VersionDetected = value; }
        }
        /// <summary>
        /// The unique key of the entry - made of Datetime & MessageId
        /// </summary>
        public Int64 Key
        {
            get { return m_DateTime.Ticks ^ m_MessageId; }
        }
        #endregion Public Properties
        #region Public methods

        /// <summary>
        /// Parses the string chunk list into log message properties
        /// Base log message properties: LogDateTime, Severity, Thread, LogName
        /// </summary>
        /// <param name="chunks">The string chunks</param>
        /// <returns>The number of chunks used</returns>
        public virtual int Parse(string[] chunks)
        {
            int rct = 0;
            if (chunks != null && chunks.Length >= 6)
            {
                int ct = 0;

                // Chunk 1, LogDateTimeString
                ct++;
                m_DateTime = DateTime.ParseExact(chunks[ct], "yyyy-MM-ddTHH:mm:ss.fffff", null);
                ct++;
                // Chunk 2, Severity, convert to the enum
                if (chunks[ct] == SEVERITY_DEBUG)
                {
                    m_Severity = SeverityType.Debug;
                }
                else if (chunks[ct] == SEVERITY_INFO)
                {
                    m_Severity = SeverityType.Info;
                }
                else if (chunks[ct] == SEVERITY_WARNING)
                {
                    m_Severity = SeverityType.Warning;
                }
                else if (chunks[ct] == SEVERITY_ERROR)
                {
                    m_Severity = SeverityType.Error;
                }
                else if (chunks[ct] == SEVERITY_FATAL)
                {
                    m_Severity = SeverityType.Fatal;
                }
                else
                {
                    m_Severity = SeverityType.Unknown;
                }

                // Here, try both the old and the new methods.  If the new method fails, try the old.
                try
                {
                    // Chunk 3, the Thread Id string
                    ct++;
                    m_ThreadId = chunks[ct];
                    // Chunk 4, The LogName string 
                    ct++;
                    m_LogName = chunks[ct];

                    m_VersionDetected = 2;
                }
                catch (FormatException)
                {
                    m_VersionDetected = 1;

                    // Chunk 3, the Thread Id string
                    ct++;
                    m_ThreadId = chunks[ct];
                    // Chunk 4, The LogName string, uses the combined LogName and Svc Name string
                    ct++;
                    // This is in the form of : "LogName IPAddress,MachineName.NumCPUs,TotalRAM[XxxBts]"
                    string trimString = chunks[ct].TrimStart(new char[] { ' ' });
                    string[] valuepairs = trimString.Split(new char[] { ' ' });
                    m_LogName = valuepairs[0];
                    ct--;
                }

                rct = ct;
            }
            return rct;
        }
        #endregion Public methods
        /// <summary>
        /// Increment the class message counter and return the new value (or 0 if counter exceeded int max)
        /// </summary>
        /// <returns>The new message number</returns>
        private static int GetNextMessageNumber()
        {
            // To counter possibility of int16 exceeded, wrap to 0
            return Interlocked.Increment(ref s_MessageNumber) & UInt16.MaxValue;
        }
    }
    #endregion Base Classes

    #region Derived Classes
    /// <summary>
    /// The web services consumer log message object
    /// </summary>
    #region LogMsg
    public class LogWebMsg : LogMsg
    {
        private const string TYPE_REQUEST = "Request:";
        private const string TYPE_RESPONSE = "Response:";
        private char[] CHUNK_DELIMITER = new char[] { ' ' };
        private WebServicesEventType m_RequestAction;
        private string m_ServiceName;
        private string m_RequestParams;
        private string m_RequestURL;
        private string m_Results;

        /// <summary>
        /// Class constructor
        /// </summary>
        public LogWebMsg()
        {
            m_RequestAction = WebServicesEventType.Unknown;
            m_ServiceName = "";
            m_RequestParams = "";
            m_RequestURL = "";
            m_Results = "";
        }
        #region Public properties
        /// <summary>
        /// The web services event type, either request or response
        /// </summary>
        public WebServicesEventType RequestAction
        {
            get { return m_RequestAction; }
            set { m_RequestAction = value; }
        }
        /// <summary>
        /// The web services service name
        /// </summary>
        public string ServiceName
        {
            get { return m_ServiceName; }
            set { m_ServiceName = value; }
        }
        /// <summary>
        /// The web services parameters portion of the URL string
        /// </summary>
        public string RequestParams
        {
            get { return m_RequestParams; }
            set { m_RequestParams = value; }
        }
        /// <summary>
        /// The full path portion of the web url
        /// </summary>
        public string RequestURL
        {
            get { return m_RequestURL; }
            set { m_RequestURL = value; }
        }
        /// <summary>
        /// The result string from the web services request
        /// </summary>
        public string Results
        {
            get { return m_Results; }
            set { m_Results = value; }
        }
        #endregion Public properties
        #region Public methods

        /// <summary>
        /// Parses the message list into web services event properties
        /// Extended message properties: RequestAction, ServiceName, RequestParams, RequestURL, Results
        /// </summary>
        /// <param name="chunks">The string chunks</param>
        /// <returns>The number of chunks used</returns>
        public override int Parse(string[] chunks)
        {
            int rct = 0;
            if (chunks != null)
            {
                rct = base.Parse(chunks);
                if (chunks.Length >= 6)
                {
                    if (rct + 1 < chunks.Length)
                    {
                        int ct = -1;  // Subtract 1 from the first/special cased index to have the incrementors not increment to 1+...
                        string[] eventchunks = null;   // The array of strings with the data parsed from the event chunk string

                        // Now, if we're parsing the new or old log file format:
                        if (VersionDetected > 1)
                        {
                            // Break out the event chunks string into more chunks - This is assuming the new format, so there should be(4) chunks exactly.
                            eventchunks = chunks[rct + 1].Split(CHUNK_DELIMITER, 4);
                        }
                        else
                        {
                            // This is the old format, so treat spaces specially and remove any empty strings caused by this
                            eventchunks = chunks[rct + 1].Split(CHUNK_DELIMITER);

                            // Remove any 0 length strings, because the can cause too many params...
                            int target = 0;
                            for (int list = 0; list < eventchunks.Length; list++)
                            {
                                if (eventchunks[list].Length > 0)
                                {
                                    // Trim any extra spaces
                                    eventchunks[target] = eventchunks[list].Trim();
                                    target++;
                                }
                            }
                            ct++;   // Because we subtracted 1 the first time, we need to add one to the inner most index
                        }
                        // Chunk 4'ish, The Request/Response action as follows: "Request:" OR "Response:"  in the form "Request: MyService, URLPARAM1=value, ..., URLPARAM10=value, URL=http://..."
                        ct++;
                        if (eventchunks[ct] == TYPE_REQUEST)
                        {
                            m_RequestAction = WebServicesEventType.Request;
                        }
                        else
                        {
                            m_RequestAction = WebServicesEventType.Response;
                        }
                        // Chunk 5'ish, The Service Name in the form "... ServiceName, ..."
                        ct++;
                        if (eventchunks[ct].Length <= 1)  // Because of the old format, the service name could just be a space, if that is the case, skip to the next one...
                        {
                            ct++;  
                        }
                        m_ServiceName = eventchunks[ct].Trim(new char[] { ',' });
                        // Chunk 6'ish, the type of action - request or response, continued into a new chunk
                        ct++;
                        switch (m_RequestAction)
                        {
                            case WebServicesEventType.Request:
                                // Chunk 7'ish, The Parameter list or the URL, in the form "... URLPARAM1=value, ..., URLPARAM10=value, URL=http://..."
                                string[] consumerlist = (eventchunks.Length == 4 && ct < 3 ? eventchunks[ct] + " " + eventchunks[ct + 1] : eventchunks[ct]).Split(CHUNK_DELIMITER);
                                if (consumerlist != null && consumerlist.Length >= 2)
                                {
                                    // When there are only two, NO Params, just return URL
                                    if (consumerlist.Length == 2)
                                    {
                                        m_RequestParams = SplitAnEqualsChunk(consumerlist[0]);
                                    }
                                    else
                                    {
                                        // When there are n-1 params, concatenate them back together

                                        StringBuilder parambuf = new StringBuilder(200);
                                        for (int jdx = 0; jdx < consumerlist.Length - 1; jdx++)
                                        {
                                            parambuf.Append(consumerlist[jdx]);
                                        }
                                        m_RequestParams = parambuf.ToString();
                                    }
                                    // Get the last of the list of chunks, the URL
                                    m_RequestURL = SplitAnEqualsChunk(consumerlist[consumerlist.Length - 1]);
                                }
                                break;
                            case WebServicesEventType.Response:
                                // Chunk 7, The Result, means that the service returned normally in the form "Result=Value" OR Error=Error Type in the form "Error=Error Reason"
                                if (eventchunks.Length == 4 && ct < 3)
                                {
                                    m_Results = SplitAnEqualsChunk(eventchunks[ct] + " " + eventchunks[ct+1]);
                                }
                                else
                                {
                                    m_Results = SplitAnEqualsChunk(eventchunks[ct]);
                                }
                                break;
                        }
                        rct = ct;
                    }
                }
            }
            return rct;
        }
        #endregion Public methods
        #region Private methods
        /// <summary>
        /// Splits the "PARAM=Value" chunk into a singular "Value" result string.  The value result string has trailing comma's removed if they are there!
        /// </summary>
        /// <param name="chunkString">The "PARAM=Value" chunk to split</param>
        /// <returns>The "Value" portion of the split chunk</returns>
        private string SplitAnEqualsChunk(string chunkString)
        {
            if (chunkString != null)
            {
                string[] param = chunkString.Split(new char[] { '=' }, 2);
                if (param != null)
                {
                    if (param.Length == 2)
                    {
                        return param[1].TrimEnd(new char[] { ',' });
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        #endregion Private methods
    }// class LogWebMsg
    #endregion LogMsg
    /// <summary>
    /// The Event Cpature log message object
    /// </summary>
    #region LogMsg
    public class LogUIMsg : LogMsg
    {
        private char[] CHUNK_DELIMITER = new char[] { ' ' };
        private string m_Sender;
        private EventCaptureEventType m_UIEventAction;
        private string m_SenderType;
        private Point m_Location;
        private string m_SenderParams;

        /// <summary>
        /// Class constructor
        /// </summary>
        public LogUIMsg()
        {
            m_Sender = "";
            m_UIEventAction = EventCaptureEventType.Unknown;
            m_SenderType = "";
            m_SenderParams = "";
        }
        #region Public properties
        /// <summary>
        /// The UI control who sent the event
        /// </summary>
        public string Sender
        {
            get { return m_Sender; }
            set { m_Sender = value; }
        }
        /// <summary>
        /// The UI event type
        /// </summary>
        public EventCaptureEventType UIEventAction
        {
            get { return m_UIEventAction; }
            set { m_UIEventAction = value; }
        }
        /// <summary>
        /// The type of UI object that sent the event
        /// </summary>
        public string SenderType
        {
            get { return m_SenderType; }
            set { m_SenderType = value; }
        }
        /// <summary>
        /// The point parameters of the mouse (if its a mouse event)
        /// </summary>
        public Point Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }
        /// <summary>
        /// The sender param string, either the char of a key or null
        /// </summary>
        public string SenderParams
        {
            get { return m_SenderParams; }
            set { m_SenderParams = value; }
        }
        #endregion Public properties
        #region Public methods
        /// <summary>
        /// Parses the message list into UI event properties
        /// Extended message properties: Sender, UIEventAction, SenderType, Location, SenderParams
        /// </summary>
        /// <param name="chunks">The string chunks</param>
        /// <returns>The number of chunks used</returns>
        public override int Parse(string[] chunks)
        {
            int rct = 0;
            if (chunks != null)
            {
                rct = base.Parse(chunks);
                if (chunks.Length >= 6)
                {
                    if (rct + 1 < chunks.Length)
                    {
                        int ct = -1; // Subtract 1 from the first/special cased index to have the incrementors not increment to 1+...
                        string[] chunk = null;   // The array of strings with the data parsed from the event chunk string
                        
                        // Now, if we're parsing the new or old log file format:
                        if (VersionDetected > 1)
                        {
                            // Break out the event chunks string into more chunks - This is assuming the new format, so there should be(5) chunks exactly.
                            chunk = chunks[rct + 1].Split(CHUNK_DELIMITER, 5);
                        }
                        else
                        {
                            // This is the old format, so treat spaces specially and remove any empty strings caused by this
                            chunk = chunks[rct + 1].Split(CHUNK_DELIMITER);

                            // Remove any 0 length strings, because the can cause too many params...
                            int target = 0;
                            for (int list = 0; list < chunk.Length; list++)
                            {
                                if (chunk[list].Length > 0)
                                {
                                    // Trim any extra space chars, chunk fragments..
                                    chunk[target] = chunk[list].Trim();
                                    target++;
                                }
                            }
                            ct++;   // Because we subtracted 1 the first time, we need to add one to the inner most index
                        }

                        if (chunk != null && chunk.Length >= 5)
                        {
                            /*	Chunk format is:	"Sender: controlname, EventAction: eventname, SenderType: Control Type, Location: 0,0, SenderParams: <Keyname> or null"
                             *	Where:				"Sender: " + result[0] "                , EventAction: " "               , SenderType: "                 , Location: " result[1] : result[2] "                                     , SenderParams: " <> capture if it can be gotten" */
                            // Chunk 0, The Sender Name
                            ct++;
                            m_Sender = SplitEventChunk(chunk[ct]);
                            // Chunk 1a, The UI Event Action
                            ct++;
                            string enumString = SplitEventChunk(chunk[ct]);
                            try
                            {
                                m_UIEventAction = (EventCaptureEventType)(Enum.Parse(typeof(EventCaptureEventType), enumString));
                            }
                            catch (ArgumentException)
                            {
                                m_UIEventAction = EventCaptureEventType.Unknown;
                            }
                            // Chunk 2, The UI Sender Type
                            ct++;
                            m_SenderType = SplitEventChunk(chunk[ct]);
                            // Chunk 3, the Control position as a Point object
                            ct++;
                            string locStr = SplitEventChunk(chunk[ct]);
                            m_Location = SplitLocationString(locStr);
                            // Chunk 4, the SenderParams string - Trim off any <> symbols from the Keyname
                            ct++;
                            m_SenderParams = SplitEventChunk(chunk[ct]).Trim(new char[] { '<', '>' }); 
                        }
                        rct = ct;
                    }
                }
            }
            return rct;
        }
        #endregion Public methods
        #region Private methods
        /// <summary>
        /// Splits the "EVENTNAME: Value" chunk into a singular "Value" result string.  The value result string has trailing comma's removed if they are there!
        /// </summary>
        /// <param name="chunkString">The "EVENTNAME: Value" chunk to split</param>
        /// <returns>The "Value" portion of the split chunk</returns>
        private string SplitEventChunk(string chunkString) 
        {
            if (chunkString != null)
            {
                string[] param = chunkString.Split(new char[] { ':' },2);
                if (param != null)
                {
                    if (param.Length == 2)
                    {
                        return param[1].TrimEnd(new char[]{','});
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Splits the "Location: X,Y" chunk into a singular Point object.
        /// </summary>
        /// <param name="chunkString">The "Location: X,Y" chunk to split</param>
        /// <returns>The new Point object containing the split chunk's contents</returns>
        private Point SplitLocationString(string chunkString)
        {
            if (chunkString != null)
            {
                string[] locations = chunkString.Split(new char[] { ',' },2);
                if (locations != null)
                {
                    if (locations.Length == 2)
                    {
                        return new Point(int.Parse(locations[0]), int.Parse(locations[1]));
                    }
                    else
                    {
                        return new Point(0, 0);
                    }
                }
                else
                {
                    return new Point(0, 0);
                }
            }
            else
            {
                return new Point(0, 0);
            }
        }
        #endregion Private methods
    }//class LogUIMsg
    #endregion LogMsg
    
    /// <summary>
    /// The info/debug/warning/error/fatal log message object
    /// </summary>
    #region LogMsg
    public class LogTextMsg : LogMsg
    {
        private char[] CHUNK_DELIMITER = new char[] { ' ' };
        private int m_ErrorNumber;
        private string m_TextMessage;

        /// <summary>
        /// Class constructor
        /// </summary>
        public LogTextMsg()
        {
            m_ErrorNumber = 0;
            m_TextMessage = "";
        }
        #region Public properties
        /// <summary>
        /// The error number on Warn-Fatal messages
        /// </summary>
        public int ErrorNumber
        {
            get { return m_ErrorNumber; }
            set { m_ErrorNumber = value; }
        }
        /// <summary>
        /// The messages text
        /// </summary>
        public string TextMessage
        {
            get { return m_TextMessage; }
            set { m_TextMessage = value; }
        }
        #endregion Public properties
        #region Public methods

        /// <summary>
        /// Parses the message list into text event properties
        /// Extended message properties: ErrorNumber, TextMessage
        /// </summary>
        /// <param name="chunks">The string chunks</param>
        /// <returns>The number of chunks used</returns>
        public override int Parse(string[] chunks)
        {
            int rct = 0;
            if (chunks != null)
            {
                rct = base.Parse(chunks);
                if (chunks.Length >= 6)
                {
                    if (rct + 1 < chunks.Length)
                    {
                        string[] textparts = chunks[rct + 1].Split(CHUNK_DELIMITER, 2);
                        int ct = -1;

                        if (VersionDetected > 1)
                        {
                            // Extract the (100) error number, if there is one, from the chunk
                            ct++;
                            string errorString1 = textparts[ct].Trim(new char[] { '(', ')' });
                            if (!Int32.TryParse(errorString1, out m_ErrorNumber))
                            {
                                m_ErrorNumber = 0;
                                textparts = new string[] { "", chunks[rct + 1] };
                            }
                            // Force TextMessage to exactly what it was in the chunk, no funny space business here!
                            ct++;
                            m_TextMessage = textparts[ct];
                        }
                        else
                        {
                            // Trim leading spaces off the TextMessage, because older code would have shown up as a bug in the LogViewer
                            m_TextMessage = chunks[rct + 1].TrimStart(new char[] { ' ' }); 
                        }
                        rct = ct;
                    }
                }
            }
            return rct;
        }
        #endregion Public methods
    }// class LogTextMsg
    #endregion LogMsg

    /// <summary>
    /// General testing and general logging class
    /// </summary>
    #region LogMsg
    public class BaseLoggingClass
    {
        private string m_LastResult;
        private int m_LastResultCode;
        private string m_TestingXMLString;
        private Object m_TestingObject;
        private Object m_TestingResultObject;
        private bool m_PerformingTest;
        /// <summary>
        /// Base class constructor
        /// </summary>
        public BaseLoggingClass()
        {
            m_TestingXMLString = "";
            m_PerformingTest = false;
            m_LastResult = "";
            m_LastResultCode = 0;
        }

        #region Testing Public properties
        /// <summary>
        /// The last result string
        /// </summary>
        public string LastResult
        {
            get { return m_LastResult; }
            set { m_LastResult = value; }
        }
        /// <summary>
        /// The last result code
        /// </summary>
        public int LastResultCode
        {
            get { return m_LastResultCode; }
            set { m_LastResultCode = value; }
        }
        /// <summary>
        /// The xml string that is used for automated testing - assigned after recieving the log files xml dat for a given message
        /// </summary>
        public string TestingXMLString
        {
            get { return m_TestingXMLString; }
            set { m_TestingXMLString = value; }
        }
        /// <summary>
        /// The testing object thats used before each test call to setup or define test parameters
        /// </summary>
        public object TestingObject
        {
            get { return m_TestingObject; }
            set { m_TestingObject = value; }
        }
        /// <summary>
        /// The container for the result of a test call
        /// </summary>
        public object TestingResultObject
        {
            get { return m_TestingResultObject; }
            set { m_TestingResultObject = value; }
        }
        /// <summary>
        /// The flag for when a log entries source code is in the middle of an automated test call
        /// </summary>
        public bool PerformingAutomatedTest
        {
            get { return m_TestingXMLString.Length > 0 || m_PerformingTest; }
            set { m_PerformingTest = value; }
        }
        #endregion Testing Public properties
    }// class BaseLoggingClass
    #endregion LogMsg

    #endregion Derived Classes

}
