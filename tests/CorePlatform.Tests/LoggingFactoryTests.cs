/*
 * Builds a log4net section whose file appender writes to a new temp path. It initializes logging
 * through that section, logs one formatted Info line and one Debug line with a lazily computed
 * argument, and then reads the file back to check both lines.
 */
using System;
using System.IO;
using Melbevia.Retail.IntegrationAgent.Platform;
using Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net;
using Xunit;

public class LoggingFactoryTests
{
    // UpdateController's path: a log4net section -> Log4NetLoggingConfigurator -> LoggingFactory from "CorePlatform" -> ILogger -> file.
    [Fact]
    public void InitializedFromLog4NetSectionWritesToItsFileAppender()
    {
        // The "logs" folder does not exist yet; the file appender has to create it on the first
        // write.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "logs", "Agent.log");
        // MinimalLock opens the file only for each write, so File.ReadAllText below can read it
        // while the appender stays configured.
        string section = "<log4net><appender name='MainAppLog' type='log4net.Appender.FileAppender'>" +
                         "<param name='File' value='" + file + "'/><lockingModel type='log4net.Appender.FileAppender+MinimalLock'/>" +
                         "<layout type='log4net.Layout.PatternLayout'><conversionPattern value='%level %logger %message%newline'/></layout></appender>" +
                         "<root><level value='DEBUG'/><appender-ref ref='MainAppLog'/></root></log4net>";

        Assert.True(LoggingFactory.InitializeLogging("CorePlatform", "Melbevia.Retail.IntegrationAgent.Platform.Logging.Log4Net.Log4NetLoggingProvider", new Log4NetLoggingConfigurator(section)));
        ILogger log = LoggingFactory.GetLogger("Updater");
        log.Info("Package {0} applied", 7);
        // The Func argument is evaluated only when the line is written; the DEBUG root level lets
        // this line through.
        log.Debug("Tree node {0}", () => "MelbeviaIntegrationAgent");

        string text = File.ReadAllText(file);
        // The pattern prints level, logger and message, so the "(0)" before the text must come
        // from the ILogger's own message format.
        Assert.Contains("INFO Updater (0) Package 7 applied", text);
        Assert.Contains("DEBUG Updater (0) Tree node MelbeviaIntegrationAgent", text);
    }
}
