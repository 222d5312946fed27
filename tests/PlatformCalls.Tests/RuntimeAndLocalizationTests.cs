/*
 * Covers two lookups that go through the shared AppContext. AppSettings takes a value from the
 * config file and keeps it in the context under its key, so a second AppSettings instance sees a
 * change made through the first, and ClearEntry removes the key from the context. Localization
 * registers a TextManager in the same context, and LocalizedString and direct GetText calls use
 * it; the expected text is English for both fr-FR and de-DE.
 */
using System.Globalization;
using Melbevia.Platform.Localization;
using Melbevia.Platform.Runtime;
using Xunit;

public class RuntimeAndLocalizationTests
{
    // AppSettings reads the config file once, then serves (and clears) the value through the AppContext.
    [Fact]
    public void AppSettingsCachesConfigValuesInTheAppContext()
    {
        AppSettings settings = new AppSettings();
        Assert.Equal("from config", settings["Platform.ConfiguredSetting"]);
        Assert.Equal("from config", AppContext.GetContext().GetObject("Platform.ConfiguredSetting", typeof(string)));

        settings["Platform.ConfiguredSetting"] = "changed";
        // A new instance still reads "changed", which shows that the value is held in the shared
        // context and not in the instance.
        Assert.Equal("changed", new AppSettings()["Platform.ConfiguredSetting"]);
        settings.ClearEntry("Platform.ConfiguredSetting");
        Assert.Null(AppContext.GetContext().GetObject("Platform.ConfiguredSetting", typeof(string)));
    }

    // A server-made LocalizedString is read on the client through the registered TextManager and the TextLiterals resource.
    [Fact]
    public void LocalizedStringReadsItsTextForTheCurrentCulture()
    {
        TextManager.Initialize(new DefinedTextResources());
        CultureInfo prior = CultureManager.Instance.CurrentCulture;
        // The process-wide culture is changed and is put back in the finally block, so other tests
        // are not left running in fr-FR.
        CultureManager.Instance.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            Assert.Equal("Error Applying Updates: disk full", new LocalizedString(AppPlatformText.LitErrorApplyingUpdates, "disk full").Message);
            Assert.Equal("Page", ((ITextManager)AppContext.GetContext().GetObject("TextManager", typeof(ITextManager))).GetText(AppPlatformText.LitReportFactoryPage, new CultureInfo("de-DE")));
        }
        finally
        {
            CultureManager.Instance.CurrentCulture = prior;
        }
    }
}
