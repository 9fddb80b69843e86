/*
 * Each test gets a new in-process store server on a free loopback port, and its address is
 * published through DORTALOR_STUB_URL for the code under test. Sign-in goes through the singleton
 * MinionAddonManager, and separately through a MinionService made by Service, which calls the same
 * server with its own session. Product8 joins product 8's add-ons from the service with their tags
 * and gives the product an empty temp bot folder. The tests then walk through add-on install,
 * update, uninstall and deletion, the store's filters and categories, the key lists, the cart
 * through checkout, payment and cancelling, and refused key activations.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using DORTALOR.Api;
using DORTALOR.Api.Model;
using DORTALOR.Core.Enum;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Models;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Microsoft.AspNetCore.Builder;
using MinionAPI;
using Xunit;

namespace DORTALOR.Tests;

/// <summary>
/// Sign-in, add-on install, store filters, cart and orders through MinionAddonManager, MinionService
/// and the store view models, against the store API stand-in (user tester / minion-pass). The
/// manager's add-on list, order and keycode methods show WPF dialogs in their catch blocks, so
/// they cannot even be compiled without WPF; those paths are taken through MinionService.
/// </summary>
[Collection("Launcher")]
public class StoreTests : IAsyncLifetime
{
    /// <summary>
    /// Add-on UUIDs from the server's data for product 8; add-ons are picked by these rather than
    /// by name.
    /// </summary>
    private const string CoreLib = "a0000000-0000-4000-8000-000000000101", RotationPack = "a0000000-0000-4000-8000-000000000102",
        GatherHelper = "a0000000-0000-4000-8000-000000000103", OldRadar = "a0000000-0000-4000-8000-000000000105";
    /// <summary>
    /// xUnit makes a new class instance for each test, so InitializeAsync and DisposeAsync give
    /// every test its own server.
    /// </summary>
    private WebApplication app;
    /// <summary>
    /// A singleton, so its sign-in state carries from one test to the next.
    /// </summary>
    private static MinionAddonManager Manager => MinionAddonManager.Instance;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, and contentRoot lets the server find its data
        // files beside the tests.
        app = StoreServer.StubServer.Create(["--urls", "http://127.0.0.1:0", "--contentRoot", AppContext.BaseDirectory]);
        await app.StartAsync();
        // The address is only known once the server has started, so it is published after
        // StartAsync.
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", app.Urls.First());
        Manager.InitSSL();
        DortaLorSettings.Instance.UseBetaAddons = false;
        // With mandatory add-ons hidden, CoreLib is missing from the store list in the filter
        // test.
        DortaLorSettings.Instance.ShowMandatoryAddons = false;
    }

    public async Task DisposeAsync()
    {
        // Cleared so that no later test reaches the stopped server.
        Environment.SetEnvironmentVariable("DORTALOR_STUB_URL", null);
        await app.StopAsync();
    }

    private static async Task SignIn() => Assert.Equal("ok", (await Manager.DoLoginAsync("tester", "minion-pass")).result);

    private async Task<MinionService> Service()
    {
        // The URL factory is read for each call, so the service talks to this test's server.
        var service = new MinionService(() => app.Urls.First());
        Assert.Equal("ok", (await service.DoLoginAsync("tester", "minion-pass")).result);
        return service;
    }

    /// <summary>Product 8 with its tagged add-ons, its bot folder a new temp folder holding LuaMods.</summary>
    private async Task<MinionProduct> Product8()
    {
        // The manager must be signed in first, since RetrieveProductListAsync gives null to
        // refused credentials.
        await SignIn();
        var service = await Service();
        var tags = await service.GetTagsAsync();
        var addons = (await service.GetMinionAddonsAsync()).Where(a => a.Product == 8).ToList();
        // Tags are joined to add-ons by AddonUUid, because the two lists come from separate calls.
        addons.ForEach(a => a.Tags = tags.Where(t => t.AddonUUid == a.AddonUUid));
        var product = (await Manager.RetrieveProductListAsync()).Single(p => p.Id == 8);
        // A temp folder holding LuaMods gives the product a fresh install location, so earlier
        // tests' packages cannot be found.
        product.Settings.Path = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(product.Settings.Path, "LuaMods"));
        product.PopulateAddons(addons, new List<int>());
        return product;
    }

    [Fact]
    public async Task SignInWithRightPasswordGivesCredentialsAndWrongOneIsRefused()
    {
        var result = await Manager.DoLoginAsync("tester", "wrong");
        Assert.NotEqual("ok", result.result);
        Assert.False(Manager.LoggedIn);
        // A refused sign-in gives an empty key list rather than an exception.
        Assert.Empty(await Manager.RetrieveUserKeyList());

        await SignIn();
        Assert.True(Manager.LoggedIn);
        Assert.Equal("1001", Manager.Uid);
        // The secret is 32 lowercase hex characters and the checksum key 64.
        Assert.Matches("^[0-9a-f]{32}$", Manager.Secret);
        Assert.Equal(2, (await Manager.RetrieveUserKeyList()).Count());
        Assert.Matches("^[0-9a-f]{64}$", await Manager.GetChecksumKeyAsync());

        // Saved credentials sign in again without the password, as LoginView's auto sign-in does.
        var (uid, secret) = (Manager.Uid, Manager.Secret);
        // InitSSL starts the manager over, and only Uid and Secret are given back, with no
        // password.
        Manager.InitSSL();
        Manager.Uid = uid;
        // Refused saved credentials give no product list, so the add-on list can reset them.
        Manager.Secret = "refused";
        Assert.Null(await Manager.RetrieveProductListAsync());
        Manager.Secret = secret;
        Assert.NotEmpty(await Manager.RetrieveProductListAsync());
    }

    [Fact]
    public async Task OwnedAddonIsInstalledReadBackUpdatedAndRemovedWhileOthersAreRefused()
    {
        var product = await Product8();
        var luaMods = Path.Combine(product.Settings.Path, "LuaMods");
        var core = product.Addons.Single(a => a.AddonUUid == CoreLib);

        await Manager.InstallAddonAsync(core, luaMods);
        // Replace removes the UUID's four dashes, so the package lands at LuaMods/CoreLib/<32
        // hex>.paf.
        var file = Path.Combine(luaMods, "CoreLib", CoreLib.Replace("-", "") + ".paf");
        Assert.Equal(file, core.LocalAddon.LocalPath);
        Assert.True(core.Installed);
        Assert.False(core.NeedsUpdate);

        // An older package on disk is found by its header and updated.
        File.WriteAllText(file, $"PAF;{CoreLib};0.9.0\n");
        product.PopulateLocalAddons();
        Assert.Equal("0.9.0", core.LocalAddon.Header.Version);
        Assert.True(core.NeedsUpdate);
        core.Pafcontent = null;
        await Manager.UpdateAddonAsync(core);
        // The header on disk is read again, so this shows the file was rewritten and not just the
        // in-memory state.
        Assert.Equal("1.0.0", PAFHeader.Read(file).Version);
        Assert.False(core.NeedsUpdate);

        await Task.Run(core.Uninstall);
        Assert.False(File.Exists(file));
        Assert.False(core.Installed);

        // Not owned, trial not running: the store refuses the package and nothing is written.
        var rotation = product.Addons.Single(a => a.AddonUUid == RotationPack);
        await Manager.InstallAddonAsync(rotation, luaMods);
        Assert.False(rotation.Installed);
        Assert.False(Directory.Exists(Path.Combine(luaMods, rotation.Name)));
        // StartTrialAsync gives null, so no trial can be started for this add-on either.
        Assert.Null(await Manager.StartTrialAsync(rotation));

        // A disabled add-on's package is deleted.
        var radar = product.Addons.Single(a => a.AddonUUid == OldRadar);
        await Manager.InstallAddonAsync(radar, luaMods);
        Assert.True(radar.Installed);
        foreach (var disabled in await Manager.GetDisabledAddonListAsync())
            await product.DeleteDisabledPafAsync(disabled.addonuuid);
        Assert.False(radar.Installed);
        // No .paf is left in any subfolder, so the installs above left nothing else behind.
        Assert.Empty(Directory.GetFiles(luaMods, "*.paf", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task StoreFiltersSortsAndFollowsCategories()
    {
        var product = await Product8();
        var store = new StoreViewModel(null, new ShoppingCartStoreViewModel());
        var changed = new List<string>();
        store.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        string[] Names() => store.FilteredAddons.Select(a => a.Name).ToArray();

        store.SelectedMinionProduct = product;
        // Only the top-level categories are shown before one is picked.
        Assert.Equal(new[] { "Combat", "Gathering" }, store.CurrentCategories.Select(c => c.Name));
        // Mandatory CoreLib is left out, and the upgrade whose parent is not owned too.
        Assert.Equal(new[] { "GatherHelper", "OldRadar", "RotationPack" }, Names().Order());

        changed.Clear();
        store.FilterViewModel.SelectedSort = Resources.Name;
        // Changing the sort raises a change for FilteredAddons, which the view needs in order to
        // refresh.
        Assert.Contains(nameof(StoreViewModel.FilteredAddons), changed);
        Assert.Equal(new[] { "GatherHelper", "OldRadar", "RotationPack" }, Names());
        store.FilterViewModel.AddonName = "gather";
        // The name filter ignores case: "gather" matches GatherHelper.
        Assert.Equal(new[] { "GatherHelper" }, Names());
        store.FilterViewModel.AddonName = null;

        var gather = product.Addons.Single(a => a.AddonUUid == GatherHelper);
        gather.IsHidden = true;
        Assert.Equal(new[] { "OldRadar", "RotationPack" }, Names());
        store.FilterViewModel.SelectedShowAddon = Resources.HiddenFilter;
        // The hidden filter shows only the hidden add-ons; setting All and unhiding afterwards
        // puts the default view back for the category steps.
        Assert.Equal(new[] { "GatherHelper" }, Names());
        store.FilterViewModel.SelectedShowAddon = Resources.All;
        gather.IsHidden = false;

        store.SelectCategoryCommand.Execute(store.CurrentCategories.Single(c => c.Name == "Combat"));
        // Picking a category that has subcategories replaces the list with them.
        Assert.Equal(new[] { "Rotations", "Utilities" }, store.CurrentCategories.Select(c => c.Name));
        store.SelectCategoryCommand.Execute(store.CurrentCategories.Single(c => c.Name == "Rotations"));
        // A category without subcategories hides the category list and limits the add-ons to that
        // category.
        Assert.False(store.ShowCategoriesList);
        Assert.Equal(new[] { "RotationPack" }, Names());
        // ItemClick(0) goes back to the first navigated entry, which leaves one entry and the
        // three add-ons of the unfiltered view.
        store.ItemClick(0);
        Assert.Single(store.NavigatedCategories);
        Assert.Equal(3, Names().Length);
    }

    [Fact]
    public async Task KeyListsAreFilteredAndTheirChangesAnnounced()
    {
        await SignIn();
        var store = new StoreViewModel(null, new ShoppingCartStoreViewModel());
        var changed = new List<string>();
        store.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        await store.UpdateKeycodesAsync();
        Assert.Contains(nameof(StoreViewModel.FilteredMinionKeyCodes), changed);
        // Expired keys are hidden by default, so only one of the two keys is listed.
        Assert.Equal(new[] { "FFX-7H2K-4Q9M" }, store.FilteredMinionKeyCodes.Select(k => k.keycode));
        store.ShowExpiredKeyCodes = true;
        Assert.Equal(2, store.FilteredMinionKeyCodes.Count());

        changed.Clear();
        // Each change of the search text announces FilteredUnactivatedKeyCodes; "eso" matches one
        // unactivated key and "GW2" none.
        store.SearchUnactivatedKeyCodes = "eso";
        Assert.Contains(nameof(StoreViewModel.FilteredUnactivatedKeyCodes), changed);
        Assert.Single(store.FilteredUnactivatedKeyCodes);
        store.SearchUnactivatedKeyCodes = "GW2";
        Assert.Empty(store.FilteredUnactivatedKeyCodes);
    }

    [Fact]
    public async Task CartTotalsAndCheckoutGiveAPendingOrderThatStaysUnpaid()
    {
        var product = await Product8();
        var cart = new ShoppingCartStoreViewModel();
        var rotation = product.Addons.Single(a => a.AddonUUid == RotationPack);
        var key = (await Manager.GetProductsKeyAsync()).Single(k => k.Id == "6");
        cart.AddAddonToCart(rotation);
        // Adding the same add-on twice keeps one line with one unit, while the product key can be
        // added twice, giving two lines and 1 + 2 = 3 items in TotalText.
        cart.AddAddonToCart(rotation);
        cart.AddProductKeyToCart(key);
        var changed = new List<string>();
        cart.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        cart.AddProductKeyToCart(key);
        Assert.Contains(nameof(cart.TotalPrice), changed);
        Assert.Contains(nameof(cart.TotalText), changed);
        Assert.Equal(2, cart.ShoppingCartItems.Count);
        Assert.Equal(3, cart.TotalText);
        // The total is formatted with "F2" in the current culture after the euro sign.
        Assert.Equal("€" + 29.97m.ToString("F2"), cart.TotalPrice);
        Assert.True(cart.CanCheckout);

        // The order as MinionAddonManager.CheckoutOrder builds it from the cart.
        var service = await Service();
        var order = await service.CheckoutOrder(new Order
        {
            OrderItems = cart.ShoppingCartItems.Select(p => new OrderItem { ProductType = p.ProductType, ProductId = p.ItemId, Count = p.CanChangeQuantity ? p.Count : null })
        });
        Assert.Equal(PaymentStatusEnum.PAYMENT_PENDING, order.Header.CurrentPaymentStatus);
        Assert.Equal(29.97m, order.Header.Total);
        Assert.Equal(new[] { 1, 2 }, order.Items.Select(i => i.Count));
        Assert.Contains(await service.GetOrderList(), o => o.Header.OrderId == order.Header.OrderId);
        // Every line of the new order and of the orders list gets its icon, the key's from its product.
        foreach (var model in App.mapper.Map<IList<OrderSummaryModel>>(await service.GetOrderList()).Prepend(App.mapper.Map<OrderSummaryModel>(order)))
        {
            await Manager.PopulateOrderIconAsync(model);
            // PopulateOrderIconAsync fills the icon of each line of an order, for the new order
            // and for every order in the list.
            Assert.All(model.Items, i => Assert.NotEmpty(i.Icon));
        }
        // The add-on is now shown as ordered, until the order is cancelled.
        Assert.True((await service.GetMinionAddonsAsync()).Single(a => a.AddonUUid == RotationPack).Ordered);

        // Paying only returns a redirect: the order stays pending and has no keys yet.
        var payment = await service.PayOrder(new Payment { OrderId = order.Header.OrderId, PaymentProvider = 3, PaymentOption = "LTC" });
        Assert.EndsWith("/pay/" + order.Header.OrderId, payment.Payment.RedirectUrl.ToString());
        Assert.Equal(PaymentStatusEnum.PAYMENT_PENDING, (await service.GetOrder(order.Header.OrderId)).Header.CurrentPaymentStatus);
        Assert.Empty(await service.GetKeysFromOrder(order.Header.OrderId));

        await service.CancelOrder(order.Header.OrderId);
        Assert.Equal(PaymentStatusEnum.PAYMENT_CANCELED, (await service.GetOrder(order.Header.OrderId)).Header.CurrentPaymentStatus);
        // Cancelling marks the order as canceled and takes the Ordered mark off the add-on.
        Assert.False((await service.GetMinionAddonsAsync()).Single(a => a.AddonUUid == RotationPack).Ordered);
    }

    /// <summary>The manager shows KeyLocked, KeyAlreadyActivated or KeyNotFound for these statuses.</summary>
    [Fact]
    public async Task KeycodeActivationIsRefusedWithItsStatus()
    {
        var service = await Service();
        foreach (var (keycode, status, message) in new[] { ("ESO-5T7Y-8K2L", 422, "Key activation is locked"), ("FFX-7H2K-4Q9M", 421, "Key already activated"), ("NOPE", 423, "Key not found") })
        {
            // ActivateKeyCode throws HttpRequestException, with the refusal's status code and the
            // server's message.
            var ex = Assert.Throws<HttpRequestException>(() => service.ActivateKeyCode(keycode));
            Assert.Equal((HttpStatusCode)status, ex.StatusCode);
            Assert.Equal(message, ex.Message);
        }
        // None of the refused activations changed the user's list of unactivated keys, which still
        // holds one key.
        Assert.Single(await service.GetUserUnactivatedKeyList());
    }
}
