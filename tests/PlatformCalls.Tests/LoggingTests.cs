/*
 * Drives two writers through the process-wide LoggingFactory and reads the first line of each log
 * file back with the log viewer's own parsers. TraceLogger is initialized with a file path, and
 * EventCapture writes through a "UIEventLog" logger set up from inline XML. Each test shuts
 * logging down in a finally block before it reads, so the file is complete and the factory is left
 * clear for the other test. Both tests split the line into at most six space-separated chunks,
 * which is how LogTextMsg and LogUIMsg expect their input.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Logging.LogViewer;
using Xunit;

// One class: both tests set up the process-wide LoggingFactory.
public class LoggingTests
{
    /// <summary>
    /// Opening with FileShare.ReadWrite lets the read succeed even while another handle still has
    /// the file open for writing; only the first line is returned, or null for an empty file.
    /// </summary>
    private static string ReadLine(string file)
    {
        using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
        {
            return reader.ReadLine();
        }
    }

    // TraceLogger writes through the DotNetLogger into its file, in lines the log viewer reads.
    [Fact]
    public void TraceLoggerWritesViewerLinesToItsFile()
    {
        // A GUID name gives each run its own log file.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
        try
        {
            TraceLogger.Initialize(file);
            TraceLogger.LogInfo("Started {0}", "agent");
        }
        finally
        {
            LoggingFactory.ShutdownLogging();
        }

        // With a limit of 6, the last chunk keeps the rest of the line, spaces included, so a
        // message such as "Started agent" stays whole.
        string[] chunks = ReadLine(file).Split(new char[] { ' ' }, 6);
        LogTextMsg msg = new LogTextMsg();
        msg.Parse(chunks);
        Assert.Equal(":STD:", chunks[0]);
        Assert.Equal(SeverityType.Info, msg.Severity);
        Assert.Equal("Started agent", msg.TextMessage);
    }

    /// <summary>
    /// Has only the Name and PasswordChar members. The test expects its type's full name as the
    /// sender type and its "secret" text to come back as SUPPRESSED.
    /// </summary>
    private class PasswordBox
    {
        public string Name { get { return "txtPassword"; } }
        public char PasswordChar { get { return '*'; } }
    }

    // EventCapture writes a UI event that the log viewer's :UI: parser reads back, with a password hidden.
    [Fact]
    public void EventCaptureWritesUILinesTheViewerParses()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "UI.log");
        // The UI pattern puts out six space-free fields (prefix, date, level, thread, logger,
        // message), which matches the split into six chunks. Only the UIEventLog logger is tied to
        // the appender.
        string xml = "<log4net><appender name='UI' type='log4net.Appender.FileAppender'>" +
                     "<param name='File' value='" + file + "'/><layout type='log4net.Layout.PatternLayout'>" +
                     "<conversionPattern value=':UI: %date{yyyy-MM-ddTHH:mm:ss.fffff} %level %thread %logger %message%newline'/></layout></appender>" +
                     "<logger name='UIEventLog'><level value='DEBUG'/><appender-ref ref='UI'/></logger></log4net>";
        try
        {
            LoggingFactory.InitializeLogging(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            EventCapture.LoggingEnabled = true;
            // On an unnamed thread, as a UI thread is: the viewer takes the thread as one word.
            Thread uiThread = new Thread(() => EventCapture.LogEvent(new PasswordBox(), Melbevia.Platform.Logging.EventCaptureEventType.TextChanged, "secret"));
            uiThread.Start();
            // Joining waits until the event has been logged, so the line exists before
            // ShutdownLogging runs.
            uiThread.Join();
        }
        finally
        {
            LoggingFactory.ShutdownLogging();
        }

        LogUIMsg msg = new LogUIMsg();
        msg.Parse(ReadLine(file).Split(new char[] { ' ' }, 6));
        Assert.Equal("UIEventLog", msg.LogName);
        Assert.Equal("txtPassword", msg.Sender);
        Assert.Equal(Melbevia.Platform.Logging.LogViewer.EventCaptureEventType.TextChanged, msg.UIEventAction);
        Assert.Equal(typeof(PasswordBox).FullName, msg.SenderType);
        Assert.Equal("SUPPRESSED", msg.SenderParams);
    }
}
