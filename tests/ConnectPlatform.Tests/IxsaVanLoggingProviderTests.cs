/*
 * Loads the logging provider by assembly and type name, configures it from inline log4net XML with
 * one file appender and the pattern "%logger %message%newline", logs one formatted line and shuts
 * the provider down before reading the file back.
 */
using System.IO;
using System.Reflection;
using Melbevia.Connect.Logging;
using Melbevia.Platform.Logging;
using Xunit;

namespace ConnectPlatform.Tests
{
    public class IxsaVanLoggingProviderTests
    {
        [Fact]
        public void ProviderNamedBy013WritesToTheIxsaVanRepository()
        {
            // A random subfolder keeps each run's log apart, and log4net's FileAppender creates
            // the missing folder when it opens the file.
            string logFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "IxsaVan.log");
            string xml = "<log4net><appender name=\"File\" type=\"log4net.Appender.FileAppender\">" +
                "<file value=\"" + logFile + "\"/><layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%logger %message%newline\"/></layout>" +
                "</appender><root><level value=\"ALL\"/><appender-ref ref=\"File\"/></root></log4net>";

            // The assembly and type 013's MelbeviaConnect.InitializeLogging names, loaded as LoggingFactory loads them
            ILoggingProvider provider = Assembly.Load("Melbevia.Connect.Platform")
                .CreateInstance("Melbevia.Connect.Logging.IxsaVanLoggingProvider") as ILoggingProvider;
            Assert.NotNull(provider);
            Assert.True(provider.InitializeLogging(new IxsaVanLoggingConfigurator(xml)));
            provider.GetLogger("Connect").Info("started {0}", 1);
            provider.Shutdown();

            // The pattern prints the logger name, then the message, so the expected text shows the
            // logger seen as "Connect (0)" and "{0}" formatted with 1.
            Assert.Equal("Connect (0) started 1", File.ReadAllText(logFile).Trim());
        }
    }
}
