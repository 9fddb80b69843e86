/*
 * Checks bot file updates against a file host served from a temp copy of the test Data tree, so a
 * test can add, change or delete the host's files without touching the build output. The tests go
 * both through MinionToolhelper directly (listing, updating, crash handling and a broken tool
 * download) and through UpdaterViewModel (bot install, product update, checks across products, geo
 * filtering and a check running at the same time as an install). InitializeAsync starts the
 * server, sends it one request before publishing its URL, and sets the update settings to a known
 * baseline. Each test gets a new, empty bot folder.
 */
using DORTALOR.Api.Model;
using DORTALOR.Helpers;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using MinionAPI;
using Xunit;

namespace DORTALOR.Tests;

/// <summary>
/// Update checks and installs through MinionToolhelper and UpdaterViewModel, against the file host
/// stand-in (run on a copy of its data, so a test can publish a change) and the update tool stand-in.
/// </summary>
[Collection("Launcher")]
public class UpdaterTests : IAsyncLifetime
{
    /// <summary>
    /// The four update roots, which are compared with the host one folder at a time.
    /// </summary>
    private static readonly string[] Folders = ["GUI", "LuaMods", "MinionFiles", "Navigation"];
    private WebApplication app;
    private string hostFiles;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test starts with its own empty bot folder.
    /// </summary>
    private readonly string bot = Directory.CreateTempSubdirectory().FullName;

    public async Task InitializeAsync()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data"), "*", SearchOption.AllDirectories))
        {
            // Keeping each file's path relative to the base directory makes root/Data mirror
            // BaseDirectory/Data.
            var target = Path.Combine(root, Path.GetRelativePath(AppContext.BaseDirectory, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        // The files the server hands out; tests write here to publish a change.
        hostFiles = Path.Combine(root, "Data", "files");
        app = StoreServer.StubServer.Create(["--urls", "http://127.0.0.1:0", "--contentRoot", root]);
        await app.StartAsync();
        // the first request builds the endpoints, which may take longer than the tool helper's 5 s timeout
        using var http = new HttpClient();
        await http.GetStringAsync(app.Urls.First() + "/DortaLor.csm");
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", app.Urls.First());
        DortaLorSettings.Instance.UpdateWasSuccesfull = true;
        // Geo files are included by default, and one test turns this off.
        DortaLorSettings.Instance.DownloadNavGeo = true;
    }

    public async Task DisposeAsync()
    {
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", null);
        await app.StopAsync();
    }

    /// <summary>
    /// Turns each entry into "&lt;root&gt;/&lt;path&gt; &lt;status&gt;", for example "GUI/main.lua
    /// Missing", so lists can be compared as strings.
    /// </summary>
    private static string[] Listed(List<MinionFile> files) => files.Select(f => $"{f.RootUpdateFolder}/{f.FullPath} {f.Status}").ToArray();

    private MinionProduct Product() => new() { Settings = new ProductSettings { Path = bot } };

    [Fact]
    public async Task CheckListsChangedMissingAndRemovedFilesAndUpdateClearsThem()
    {
        File.WriteAllText(Path.Combine(hostFiles, "Navigation", "Maps", "2.nav"), "map 2");
        var tool = await MinionToolhelper.CreateAsync();
        tool.SetBasePath(bot);
        var (files, _) = await tool.GetAllUpdateFileList();
        // The bot folder is empty, so every host file, the four copied ones plus the new 2.nav, is
        // listed as Missing.
        Assert.Equal(new[] { "GUI/main.lua Missing", "LuaMods/Common/init.lua Missing", "MinionFiles/minion.cfg Missing", "Navigation/Maps/1.nav Missing", "Navigation/Maps/2.nav Missing" }, Listed(files));
        await tool.UpdateFiles(files);

        File.WriteAllText(Path.Combine(bot, "GUI", "main.lua"), "edited");
        File.Delete(Path.Combine(bot, "MinionFiles", "minion.cfg"));
        // One folder with a changed, a missing and a removed file: the launcher's list ends in "|".
        File.WriteAllText(Path.Combine(bot, "Navigation", "Maps", "2.nav"), "edited");
        File.WriteAllText(Path.Combine(hostFiles, "Navigation", "Maps", "3.nav"), "map 3");
        // A local edit gives Changed, a local delete gives Missing, a host delete gives Removed,
        // and a host addition gives Missing.
        File.Delete(Path.Combine(hostFiles, "Navigation", "Maps", "1.nav"));
        (files, _) = await tool.GetAllUpdateFileList();
        // Order() sorts the entries, since the order of this list is not relied on.
        Assert.Equal(new[] { "GUI/main.lua Changed", "MinionFiles/minion.cfg Missing", "Navigation/Maps/1.nav Removed", "Navigation/Maps/2.nav Changed", "Navigation/Maps/3.nav Missing" }, Listed(files).Order());

        // Without the tool's end mark [!] the update never ends.
        await tool.UpdateFiles(files).WaitAsync(TimeSpan.FromSeconds(60));
        (files, _) = await tool.GetAllUpdateFileList();
        Assert.Empty(files);
        Assert.False(File.Exists(Path.Combine(bot, "Navigation", "Maps", "1.nav")));
        Assert.Equal(File.ReadAllText(Path.Combine(hostFiles, "GUI", "main.lua")), File.ReadAllText(Path.Combine(bot, "GUI", "main.lua")));
        // Quit ends this test's tool instance.
        tool.Quit();
    }

    [Fact]
    public async Task BotFilesInstalledIntoNewFolderMatchHost()
    {
        var listed = await new UpdaterViewModel(null, null).UpdateBotFilesAsync(Product());

        // A fresh copy of the host holds four files, one in each of the Folders, so all four are
        // listed for an empty bot folder.
        Assert.Equal(4, listed.Count);
        foreach (var file in Folders.SelectMany(f => Directory.GetFiles(Path.Combine(hostFiles, f), "*", SearchOption.AllDirectories)))
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(bot, Path.GetRelativePath(hostFiles, file))));
    }

    [Fact]
    public async Task ProductUpdateDownloadsFromThePatchUrlDeletesRemovedAndLeavesIgnoredFiles()
    {
        // The product's folder is not its default folder, and the files go where they were compared.
        string target = bot;
        Directory.CreateDirectory(Path.Combine(target, "GUI"));
        File.WriteAllText(Path.Combine(target, "GUI", "old.lua"), "old");
        var files = new List<MinionFile>
        {
            new("main.lua", "GUI") { RootUpdateFolder = "GUI" },
            new("minion.cfg", "MinionFiles") { RootUpdateFolder = "MinionFiles", Ignore = true },
            new("old.lua", "GUI") { RootUpdateFolder = "GUI", DeleteMe = true },
        };
        var store = new StoreViewModel(null, new ShoppingCartStoreViewModel());
        // The store product with Id 7 is the one the update entry refers to, and both point at the
        // same folder.
        store.MinionProducts.Add(new MinionProduct { Id = 7, Settings = new ProductSettings { Path = target } });
        var vm = new UpdaterViewModel(store, null);
        try
        {
            await vm.UpdateFilesAsync(new UpdateEntryModel(7, "GW2", target, true, files));

            Assert.Equal(File.ReadAllText(Path.Combine(hostFiles, "GUI", "main.lua")), File.ReadAllText(Path.Combine(target, "GUI", "main.lua")));
            Assert.False(File.Exists(Path.Combine(target, "MinionFiles", "minion.cfg")));
            Assert.False(File.Exists(Path.Combine(target, "GUI", "old.lua")));
            // UpdatePercent ends at exactly 100 once the update is done.
            Assert.Equal(100f, vm.UpdatePercent);
        }
        finally
        {
            Directory.Delete(target, true);
        }
    }

    [Fact]
    public async Task CheckListsEveryInstalledProduct()
    {
        var store = new StoreViewModel(null, new ShoppingCartStoreViewModel());
        foreach (var id in new[] { 7, 8 })
        {
            var path = Directory.CreateTempSubdirectory().FullName;
            // Each product gets a LuaMods folder, which marks it as installed there.
            Directory.CreateDirectory(Path.Combine(path, "LuaMods"));
            store.MinionProducts.Add(new MinionProduct { Id = id, Settings = new ProductSettings { Path = path } });
        }
        var vm = new UpdaterViewModel(store, null);

        await vm.CheckForUpdatesAsync(false);

        // Entries with ID 0 are left out, so only the two products are compared.
        Assert.Equal(new[] { 7, 8 }, vm.UpdateAvailableList.Select(e => e.ID).Where(id => id != 0));
    }

    [Fact]
    public async Task CheckInstallsNoAddonIntoAProductThatIsNotInstalled()
    {
        MinionAddonManager.Instance.InitSSL();
        // The manager has to be signed in for the check to reach add-ons.
        Assert.Equal("ok", (await MinionAddonManager.Instance.DoLoginAsync("tester", "minion-pass")).result);
        var store = new StoreViewModel(null, new ShoppingCartStoreViewModel());
        // The product's folder has no LuaMods: the product is not installed there.
        var product = new MinionProduct { Id = 8, Settings = new ProductSettings { Path = bot } };
        product.Addons.Add(new MinionAddon { Id = 101, Name = "HMax ACR Pack", AddonUUid = "a0000000-0000-4000-8000-000000000101", ParentProduct = product });
        store.MinionProducts.Add(product);

        await new UpdaterViewModel(store, null).CheckForUpdatesAsync(false);

        // Without a LuaMods folder the product counts as not installed, so the check installs none
        // of its add-ons.
        Assert.False(product.Addons[0].Installed);
    }

    [Fact]
    public async Task BotIsNotInstalledWhileACheckRuns()
    {
        var product = Product();
        product.Id = 7;
        var vm = new UpdaterViewModel(null, null);

        // The check is started without being awaited, so InstallBot runs while it is still going.
        var check = vm.CheckForUpdatesAsync(false);
        await vm.InstallBot(product);
        await check;

        // Settings.Path is still the bot folder, so InstallBot left the product alone while the
        // check ran.
        Assert.Equal(bot, product.Settings.Path);
    }

    [Fact]
    public async Task CheckSkipsGeoFilesUnlessNavGeoIsOn()
    {
        File.WriteAllText(Path.Combine(hostFiles, "Navigation", "Maps", "1.geo"), "geo");
        DortaLorSettings.Instance.DownloadNavGeo = false;

        var listed = await new UpdaterViewModel(null, null).UpdateBotFilesAsync(Product(), false);

        // With DownloadNavGeo off, the new .geo file is not listed, while the .nav file in the
        // same folder still is.
        Assert.DoesNotContain("Navigation/Maps/1.geo Missing", Listed(listed));
        Assert.Contains("Navigation/Maps/1.nav Missing", Listed(listed));
    }

    [Fact]
    public async Task ToolCrashOnBrokenSavedHashesClearsThatHashForTheNextCheck()
    {
        string hash = Path.Combine(bot, "hashes", "GUI.csm");
        Directory.CreateDirectory(Path.GetDirectoryName(hash));
        // Unreadable saved hashes for the GUI folder make the tool crash when it checks that
        // folder.
        File.WriteAllText(hash, "broken");
        var vm = new UpdaterViewModel(null, null);

        await vm.UpdateBotFilesAsync(Product(), false);

        // The crash removes that hash file, so the second check succeeds and lists the four host
        // files.
        Assert.False(File.Exists(hash));
        Assert.Equal(4, (await vm.UpdateBotFilesAsync(Product(), false)).Count);

        // A file the host no longer has crashes the tool during an update, which then ends.
        var tool = await MinionToolhelper.CreateAsync();
        tool.SetBasePath(bot);
        await tool.UpdateFiles([new("gone.lua", "GUI") { RootUpdateFolder = "GUI" }]).WaitAsync(TimeSpan.FromSeconds(30));
        // The crash is reported as ToolCrashed, and UpdatingNow is false, so the update ended and
        // did not hang.
        Assert.Equal((MinionToolhelper.MTErrorCodes.ToolCrashed, false), (tool.CurrentErrorCode, tool.UpdatingNow));
    }

    [Fact]
    public async Task NoToolHelperWithoutReachableHostOrWholeToolDownload()
    {
        // Nothing listens on port 1, so the host cannot be reached and no tool helper is made.
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", "http://127.0.0.1:1");

        Assert.Null(await MinionToolhelper.CreateAsync());

        // A host whose tool download breaks off: no part of the tool is left to be taken for it.
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        await using var host = builder.Build();
        // HEAD on the hash file answers OK, so the host counts as reachable and the tool download
        // is tried.
        host.MapMethods("/DortaLor.csm", ["HEAD"], () => Results.Ok());
        host.MapGet("/DortaLor/minionmultitool.exe", async context =>
        {
            // The connection ends after 2 of the 1000 bytes announced.
            context.Response.ContentLength = 1000;
            await context.Response.WriteAsync("MZ");
            await context.Response.Body.FlushAsync();
            await Task.Delay(500);
            context.Abort();
        });
        await host.StartAsync();
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", host.Urls.First());
        var old = Environment.CurrentDirectory;
        // A fresh working directory means that any file left behind could only come from this
        // download.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
        try
        {
            Assert.Null(await MinionToolhelper.CreateAsync());
            // The broken download leaves no tool file in the working directory.
            Assert.False(File.Exists(MinionToolhelper.exeName + ".exe"));
        }
        finally
        {
            Environment.CurrentDirectory = old;
        }
    }
}
