/*
 * The tests work through shared singletons, namely DortaLorSettings.Instance,
 * MinionAddonManager.Instance, App.ServiceProvider and the NLog configuration. Each test first
 * sets the state it reads, because the collection's tests run one after another in the same
 * process. The login steps are shown or hidden from the settings, the title links from the
 * manager's credentials, and the log entries from the level check boxes.
 */
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using MinionAPI;
using NLog;
using Xunit;

namespace DORTALOR.Tests;

/// <summary>
/// The shell's non-WPF logic: the first-run steps of LoginViewModel, the title links of
/// MainViewModel by sign-in state and the log page's level filter.
/// </summary>
[Collection("Launcher")]
public class ShellTests
{
    [Fact]
    public void FirstRunGoesFromLanguageToRegionToSignIn()
    {
        var settings = DortaLorSettings.Instance;
        settings.Language = "";
        settings.Region = -1;
        settings.UId = "";
        settings.Secret = "";
        var login = new LoginViewModel();
        // An empty Language shows only the language step.
        Assert.True(login.ShowLanguageSelect);
        Assert.False(login.ShowRegionSelect || login.ShowLogin);

        // SetLanguage changes the culture the resources are read in, so Resources.Cart comes back
        // in German.
        login.SetLanguage("de-DE");
        Assert.Equal("Warenkorb", Resources.Cart);
        Assert.True(login.ShowRegionSelect);
        Assert.False(login.ShowLanguageSelect || login.ShowLogin);

        login.SetRegion(Constants.MinionRegion.US);
        // MinionRegion.US is stored in the settings as 2.
        Assert.Equal(2, settings.Region);
        Assert.True(login.ShowLogin);
        Assert.True(login.ShowLoginDialog);
        Assert.False(login.ShowRegionSelect);

        settings.UId = "42";
        settings.Secret = "0123456789abcdef0123456789abcdef";
        // ShowLoginDialog reads UId and Secret from the settings each time it is read, so setting
        // them hides the dialog without any call.
        Assert.False(login.ShowLoginDialog);
        // The culture is process-wide, so English is set back for the tests that compare resource
        // texts.
        App.SetLanguage("en-US");
        Assert.Equal("Cart", Resources.Cart);
    }

    [Fact]
    public void TitleLinksFollowTheSignInState()
    {
        App.ConfigureServices();
        var main = App.ServiceProvider.GetRequiredService<MainViewModel>();
        MinionAddonManager.Instance.InitSSL();
        MinionAddonManager.Instance.Uid = "42";
        MinionAddonManager.Instance.Secret = "0123456789abcdef0123456789abcdef";
        // Nothing follows the credentials by itself: UpdateTitleLinks has to be called after Uid
        // and Secret change.
        main.UpdateTitleLinks();
        Assert.True(main.ShowShoppingCartIcon);
        Assert.Equal(new[] { "/Views/ShoppingCartStoreView.xaml", "/Views/UpdaterView.xaml", "/Views/SettingsView.xaml", "/Views/NLogView.xaml", "https://www.botstore.example/" },
            main.TitleLinks.Select(l => l.Source.ToString()));

        // Clearing Secret alone is enough to give the signed-out links.
        MinionAddonManager.Instance.Secret = "";
        main.UpdateTitleLinks();
        Assert.False(main.ShowShoppingCartIcon);
        Assert.Equal(new[] { "/Views/LoginView.xaml", "https://www.botstore.example/" }, main.TitleLinks.Select(l => l.Source.ToString()));
        MinionAddonManager.Instance.Uid = "";
    }

    [Fact]
    public void LogPageShowsTheCheckedLevelsNewestFirst()
    {
        App.ConfigureLogging();
        var log = new NLogViewModel { ShowAll = false };
        var logger = LogManager.GetLogger("ShellTests");
        logger.Info("info line");
        logger.Fatal("fatal line");
        logger.Warn("warn line");
        logger.Debug("debug line");
        // Four lines are logged, but with ShowAll off and no level checked the page lists none of
        // them.
        Assert.Empty(log.LogEntries);

        log.ShowError = true;
        log.ShowDebug = true;
        // Debug was logged after Fatal, so it comes first in the newest-first order; ShowAll stays
        // off while Warning and Info are unchecked.
        Assert.Equal(new[] { "debug line", "fatal line" }, log.LogEntries.Select(e => e.Message));
        Assert.False(log.ShowAll);

        // Setting ShowAll checks every level.
        log.ShowAll = true;
        Assert.True(log.ShowWarning && log.ShowInfo);
        Assert.Equal(new[] { "debug line", "warn line", "fatal line", "info line" }, log.LogEntries.Select(e => e.Message));

        // Unchecking one level clears ShowAll and leaves the other levels checked.
        log.ShowInfo = false;
        Assert.False(log.ShowAll);
        Assert.True(log.ShowError && log.ShowWarning && log.ShowDebug);
    }
}
