/*
 * A class fixture writes one log folder of six entries through LoggingFactory, configured by
 * inline log4net XML. It then starts a LogManager on that folder and waits until all entries are
 * cached; every test in the class shares that manager. Shown hooks the manager's message and
 * refresh events around a filter change and returns the list they build. The filter test sets and
 * clears filters in sequence, so each count depends on the filters left from earlier steps. The
 * last two tests parse single lines straight through the message classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Melbevia.Platform.Logging;
using Melbevia.Platform.Logging.LogViewer;
using Xunit;

// A log folder written through LoggingFactory/log4net in the viewer's line formats, read by a started LogManager.
public class LogFolderFixture : IDisposable
{
    /// <summary>
    /// Shared by every test in the class through IClassFixture; its filters keep whatever values a
    /// test leaves.
    /// </summary>
    public readonly LogManager Manager = new LogManager();
    /// <summary>
    /// Taken between two 50 ms pauses, so Writer1's three entries fall before Mark and Worker1's
    /// three fall after it.
    /// </summary>
    public DateTime Mark;

    public LogFolderFixture()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // {0} is both the appender name and the line tag, and {1} is the file name; the doubled
        // braces come out single after string.Format. Each line then reads: tag, date with five
        // fraction digits, level, thread, logger, message.
        string appender = "<appender name='{0}' type='log4net.Appender.FileAppender'><param name='File' value='" + dir + "/{1}.log'/>" +
                          "<layout type='log4net.Layout.PatternLayout'><conversionPattern value=':{0}: %date{{yyyy-MM-ddTHH:mm:ss.fffff}} %level %thread %logger %message%newline'/></layout></appender>";
        // STD writes Store.log, WEB writes Web.log and UI writes Till.log. WebServices and
        // UIEventLog have additivity off, so their entries go only to their own files; all other
        // loggers reach Store.log through the DEBUG root.
        string xml = "<log4net>" + string.Format(appender, "STD", "Store") + string.Format(appender, "WEB", "Web") + string.Format(appender, "UI", "Till") +
                     "<logger name='WebServices' additivity='false'><appender-ref ref='WEB'/></logger>" +
                     "<logger name='UIEventLog' additivity='false'><appender-ref ref='UI'/></logger>" +
                     "<root><level value='DEBUG'/><appender-ref ref='STD'/></root></log4net>";
        LoggingFactory.InitializeLogging(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        // Named threads: the viewer splits a line at spaces, and a pool thread's name has some.
        Write("Writer1", () =>
        {
            // Writer1 writes an Info line, a Warn line and a raw web request.
            LoggingFactory.GetLogger("Inventory").Info("Loaded {0} items", 3);
            LoggingFactory.GetLogger("Sales").Warn("Slow response: {0} ms", 2500);
            LoggingFactory.GetLogger("WebServices").Raw("Request: PriceService, Sku=B2, URL=http://127.0.0.1/price.asmx");
        });
        Thread.Sleep(50);
        Mark = DateTime.Now;
        Thread.Sleep(50);
        Write("Worker1", () =>
        {
            // Worker1 writes a two-line error, a raw web response and a raw UI click.
            LoggingFactory.GetLogger("Sales").Error("Posting failed\r\nat line 2");
            LoggingFactory.GetLogger("WebServices").Raw("Response: PriceService, Result=OK");
            LoggingFactory.GetLogger("UIEventLog").Raw("Sender:btnSave, EventAction:Click, SenderType:Button, Location:10,20, SenderParams:<none>");
        });
        // Shutting down closes the appenders, so the files are complete before the manager reads
        // them.
        LoggingFactory.ShutdownLogging();

        Manager.LogFilePath = dir;
        Manager.Startup();
        // Waits at most 200 × 100 ms = 20 s for all six entries to be cached.
        for (int i = 0; i < 200 && Manager.CachedMessageCount < 6; i++)
        {
            Thread.Sleep(100);
        }
    }

    private static void Write(string threadName, ThreadStart write)
    {
        Thread thread = new Thread(write);
        thread.Name = threadName;
        thread.Start();
        // Join makes each writer finish before the next step, so the entries keep their order
        // around Mark.
        thread.Join();
    }

    // The list after filter changes, kept as the window keeps it: each refresh empties it first.
    public List<LogMsg> Shown(Action setFilters)
    {
        List<LogMsg> shown = new List<LogMsg>();
        // Each reported message is added to the list, and a refresh-all clears it, as the window
        // does.
        LogMsgEventHandler collect = (s, e) => shown.Add(e.Message);
        EventHandler clear = (s, e) => shown.Clear();
        Manager.LogMessageNotifyEvent += collect;
        Manager.RefreshAllEvent += clear;
        // The list is filled only by events raised while the filters are set here, since the
        // handlers are removed right after.
        setFilters();
        Manager.LogMessageNotifyEvent -= collect;
        Manager.RefreshAllEvent -= clear;
        return shown;
    }

    public void Dispose()
    {
        // Shuts down the manager started in the constructor.
        Manager.Shutdown();
    }
}

public class LogViewerTests : IClassFixture<LogFolderFixture>
{
    private readonly LogFolderFixture f;

    public LogViewerTests(LogFolderFixture fixture)
    {
        f = fixture;
    }

    // Start reads every file of the folder and parses each :STD:, :WEB: and :UI: line.
    [Fact]
    public void StartedManagerParsesEveryLineOfTheFolder()
    {
        // Setting the module filter to "" triggers a refresh with no module filter, which reports
        // all six entries.
        List<LogMsg> all = f.Shown(() => f.Manager.FilterModule = "");

        Assert.Equal(6, all.Count);
        // ThreadId carries the thread's name, and the two-line text is kept whole, including its
        // line break.
        LogTextMsg error = all.OfType<LogTextMsg>().Single(m => m.Severity == SeverityType.Error);
        Assert.Equal(new object[] { "Sales", "Worker1", "Store", 0, "Posting failed\r\nat line 2" },
                     new object[] { error.LogName, error.ThreadId, error.ApplicationName, error.ErrorNumber, error.TextMessage });
        Assert.Equal("OK", all.OfType<LogWebMsg>().Single(m => m.RequestAction == WebServicesEventType.Response).Results);
        Assert.Equal(EventCaptureEventType.Click, all.OfType<LogUIMsg>().Single().UIEventAction);
        // Expects the application names in alphabetical order, matching the three file names.
        Assert.Equal(new[] { "Store", "Till", "Web" }, f.Manager.AvailableApplications);
    }

    // Each filter narrows the list as its name says; "" lifts it again.
    [Fact]
    public void FiltersNarrowTheList()
    {
        LogManager m = f.Manager;
        // Exactly "Warning" matches only the Sales Warn line.
        Assert.Single(f.Shown(() => m.FilterSeverity = "Warning"));
        // And-above adds the Error line: 2.
        Assert.Equal(2, f.Shown(() => m.FilterSeverityAndAbove = true).Count);
        f.Shown(() => { m.FilterSeverity = ""; m.FilterSeverityAndAbove = false; });

        // The Sales logger wrote the Warn and the Error: 2.
        Assert.Equal(2, f.Shown(() => m.FilterModule = "Sales").Count);
        // With the module filter cleared, three of the six entries come from Worker1.
        Assert.Equal(3, f.Shown(() => m.FilterModule = "").Count(x => x.ThreadId == "Worker1"));
        Assert.Equal(3, f.Shown(() => m.FilterThreadId = "Worker1").Count);
        // The thread filter "Worker1" is still on, so Till gives Worker1's UI click: 1.
        Assert.Single(f.Shown(() => m.FilterApplicationName = "Till"));
        f.Shown(() => { m.FilterThreadId = ""; m.FilterApplicationName = ""; });

        // Web lines are the request and the response: 2.
        Assert.Equal(2, f.Shown(() => m.FilterType = m.LiteralTypeWeb).Count);
        // Both web lines name PriceService.
        Assert.Equal(2, f.Shown(() => m.FilterWebService = "PriceService").Count);
        // The web service filter stays set but does not hide the UI line: 1.
        Assert.Single(f.Shown(() => m.FilterType = m.LiteralTypeUI));
        // The only UI line is a Click, so TextChanged matches none.
        Assert.Empty(f.Shown(() => m.FilterUIEvent = "TextChanged"));
        // With FilterWebService still "PriceService", the text lines are Info, Warn and Error: 3.
        Assert.Equal(3, f.Shown(() => { m.FilterUIEvent = ""; m.FilterType = m.LiteralTypeMsg; }).Count);
        f.Shown(() => m.FilterType = "");

        // From Mark leaves Worker1's three entries; setting the date is expected to turn the
        // filter on, since the next step turns it off by hand.
        Assert.Equal(3, f.Shown(() => m.FilterFromDate = f.Mark).Count);
        // Up to Mark leaves Writer1's three entries.
        Assert.Equal(3, f.Shown(() => { m.FilterFromDateActive = false; m.FilterToDate = f.Mark; }).Count);
        // With both date filters off, all six entries return.
        Assert.Equal(6, f.Shown(() => m.FilterToDateActive = false).Count);
    }

    // A :STD: line with no "(N)" before its text keeps the whole text, error number 0.
    [Fact]
    public void TextLineWithoutErrorNumberKeepsItsText()
    {
        LogTextMsg msg = new LogTextMsg();
        // A split on spaces into at most 6 parts gives tag, date, level, thread, logger and the
        // rest of the line.
        msg.Parse(":STD: 2024-01-02T03:04:05.12345 INFO 7 Sales Posting done".Split(new[] { ' ' }, 6));
        Assert.Equal(new object[] { 0, "Posting done" }, new object[] { msg.ErrorNumber, msg.TextMessage });
    }

    // A request line gives its parameters and URL; a response keeps a result with spaces; a UI line its fields.
    [Fact]
    public void WebAndUiLinesParseIntoTheirFields()
    {
        LogWebMsg request = new LogWebMsg();
        request.Parse(":WEB: 2024-01-02T03:04:05.12345 DEBUG 7 WebServices Request: Stock, Store=12, Item=A1, URL=http://127.0.0.1/s".Split(new[] { ' ' }, 6));
        // Request parameters are joined without spaces, each keeping its trailing comma; the URL
        // is held apart.
        Assert.Equal(new[] { "Stock", "Store=12,Item=A1,", "http://127.0.0.1/s" }, new[] { request.ServiceName, request.RequestParams, request.RequestURL });

        LogWebMsg response = new LogWebMsg();
        response.Parse(":WEB: 2024-01-02T03:04:05.12345 DEBUG 7 WebServices Response: Stock, Error=Store 12 offline".Split(new[] { ' ' }, 6));
        // The value after "Error=" keeps its spaces.
        Assert.Equal("Store 12 offline", response.Results);

        LogUIMsg ui = new LogUIMsg();
        ui.Parse(":UI: 2024-01-02T03:04:05.12345 DEBUG 7 UIEventLog Sender:txtName, EventAction:TextChanged, SenderType:TextBox, Location:5,6, SenderParams:<abc>".Split(new[] { ' ' }, 6));
        // "5,6" becomes Point(5, 6), and the angle brackets around SenderParams are dropped.
        Assert.Equal(new object[] { "txtName", EventCaptureEventType.TextChanged, "TextBox", new System.Drawing.Point(5, 6), "abc" },
                     new object[] { ui.Sender, ui.UIEventAction, ui.SenderType, ui.Location, ui.SenderParams });
    }
}
