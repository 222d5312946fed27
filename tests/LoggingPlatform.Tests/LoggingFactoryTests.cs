/*
 * Checks that LoggingFactory, once set up from a log4net XML stream, sends ILogger calls to a
 * FileAppender in that configuration's pattern. It also checks that a message whose arguments do
 * not fit its format is still written, followed by a formatting-error mark.
 */
using System;
using System.IO;
using System.Text;
using Melbevia.Platform.Logging;
using Xunit;

public class LoggingFactoryTests
{
    // A program initializes the facade from its log4net XML and writes through ILogger.
    [Fact]
    public void InitializedFactoryWritesThroughItsFileAppender()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "logs");
        string file = Path.Combine(dir, "Test.log");
        // The temp path is spliced into the XML as the appender's file, and the root level of
        // DEBUG lets the Info calls through.
        string xml = "<configuration><log4net><appender name='File' type='log4net.Appender.FileAppender'>" +
                     "<param name='File' value='" + file + "'/><layout type='log4net.Layout.PatternLayout'>" +
                     "<conversionPattern value=':STD: %level %logger %message%newline'/></layout></appender>" +
                     "<root><level value='DEBUG'/><appender-ref ref='File'/></root></log4net></configuration>";

        Assert.True(LoggingFactory.InitializeLogging(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
        LoggingFactory.GetLogger("Checkout").Info("Sale {0} posted", 42);
        // Placeholder {1} asks for a second argument that is not passed, so formatting this
        // message fails.
        LoggingFactory.GetLogger("Checkout").Info("Sale {1} posted", 42);
        // Shutting down before reading makes log4net close its appenders, so the lines are written
        // and the file is released.
        LoggingFactory.ShutdownLogging();

        Assert.Contains(":STD: INFO Checkout (0) Sale 42 posted", File.ReadAllText(file));
        // a message that does not format keeps its id
        Assert.Contains(":STD: INFO Checkout (0) Sale {1} posted [FORMATTING ERROR]", File.ReadAllText(file));
    }
}
