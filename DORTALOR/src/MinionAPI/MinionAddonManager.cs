/*
 * Wraps an IMinionService client behind one shared manager that the UI calls for sign-in,
 * catalogue, add-on files, keys, trials and orders. InitSSL must run before any other member,
 * since it creates the service that almost every method and the Uid, Secret and LoggedIn
 * properties use; until then they fail with a null reference. Most methods pass through to the
 * service, then turn failures into empty lists, nulls, logged messages or dialogs, so callers
 * rarely see exceptions. Add-on packages are fetched as bytes, written as .paf files under a
 * LuaMods folder and read back through PAFHeader.
 */
using DORTALOR;
using DORTALOR.Api;
using DORTALOR.Api.Model;
using DORTALOR.Core.Constants;
using DORTALOR.Core.Exceptions;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Models;
using DORTALOR.Settings;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Windows;

namespace MinionAPI
{
    /// <summary>
    /// Shared manager reached through Instance; holds the one service client and passes UI requests
    /// to it.
    /// </summary>
    public class MinionAddonManager
    {
        /// <summary>
        /// Created on first read of Instance and then reused for the life of the process.
        /// </summary>
        private static MinionAddonManager instance = null;
        /// <summary>
        /// Null until InitSSL runs; the credential properties below read and write this object
        /// directly.
        /// </summary>
        private IMinionService minionService;

        public static MinionAddonManager Instance
        {
            get
            {
                if (instance == null) instance = new MinionAddonManager();
                return instance;
            }
        }

        public string Uid { get => minionService.Uid; set => minionService.Uid = value; }
        public string Secret { get => minionService.Secret; set => minionService.Secret = value; }
        public bool LoggedIn { get => minionService.LoggedIn; }

        public void InitSSL()
        {
            // GetHost is passed as a delegate, so the service can ask for the host from the
            // current Region setting each time instead of taking one fixed value.
            minionService = new MinionService(GetHost);
        }

        /// <summary>
        /// Tries to delete the old addon and install the new version
        /// You should ensure that the addon is updated from addon list
        /// </summary>
        /// <param name="addon"></param>
        public async Task UpdateAddonAsync(MinionAddon addon)
        {
            // Only add-ons already on disk are refreshed; others return without calling
            // RaiseNeedsUpdate.
            if (!addon.Installed) return;

            // Reuses bytes already cached on the add-on, so a second update downloads nothing. The
            // trial flag here checks only remaining trial time, not ownership as InstallAddonAsync
            // does.
            if (addon.Pafcontent == null)
                addon.Pafcontent = await minionService.GetAddonContentAsync(addon.AddonUUid, addon.ParentProduct.Id, addon.ParentProduct.Is64, addon.IsBeta, addon.RemainingTrialTime.TotalMinutes > 0);
            // With no local record there is nowhere to write, so nothing is written, but
            // RaiseNeedsUpdate below still runs.
            if (addon.Pafcontent != null && addon.LocalAddon != null)
            {
                try
                {
                    // The existing file is removed first and the new bytes go to the same path,
                    // which keeps the trial or non-trial file name chosen at install time.
                    if (File.Exists(addon.LocalAddon.LocalPath)) File.Delete(addon.LocalAddon.LocalPath);
                    await File.WriteAllBytesAsync(addon.LocalAddon.LocalPath, addon.Pafcontent);
                    // The header is re-read from the file just written, so it matches what is now
                    // on disk.
                    addon.LocalAddon.Header = await Task.Run(() => PAFHeader.Read(addon.LocalAddon.LocalPath));
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("MAPI").Error($"Error updating {addon.Name}: {ex.Message}");
                }
            }

            // Runs whether or not the write succeeded, because any I/O or header error above is
            // only logged.
            addon.RaiseNeedsUpdate();
        }

        /// <summary>
        /// Downloads an add-on package and saves it as the only .paf in that add-on's folder, then
        /// records its path and header on the add-on.
        /// </summary>
        public async Task InstallAddonAsync(MinionAddon addon, string rootFolder)
        {
            // A blank root folder means no install location is set, so nothing is downloaded.
            if (string.IsNullOrWhiteSpace(rootFolder)) return;

            // A trial download applies only to add-ons the user doesn't own and that still have
            // trial minutes left; this choice affects both the request and the saved file name.
            bool isTrial = !addon.Owned && addon.RemainingTrialTime.TotalMinutes > 0;
            addon.Pafcontent = await minionService.GetAddonContentAsync(addon.AddonUUid, addon.ParentProduct.Id, addon.ParentProduct.Is64, addon.IsBeta, isTrial);

            // When the service returns no content, no folder is created and LocalAddon keeps its
            // old value.
            if (addon.Pafcontent != null)
            {
                // Create Addon directory
                if (!rootFolder.EndsWith(@"LuaMods"))
                    rootFolder = rootFolder + @"\LuaMods";
                // Example: root "C:\Game" becomes "C:\Game\LuaMods", and an add-on named "Foo"
                // goes into "C:\Game\LuaMods\Foo"; a root already ending in LuaMods is kept as is.
                var addonPath = Path.Combine(rootFolder, addon.Name);
                Directory.CreateDirectory(addonPath);
                // Delete old update
                await Task.Run(() =>
                {
                    // Every .paf in the folder is removed, so a trial file and a paid file never
                    // sit side by side.
                    var oldFiles = Directory.GetFiles(addonPath, "*.paf");
                    foreach (var oldFile in oldFiles)
                    {
                        try
                        {
                            File.Delete(oldFile);
                        }
                        catch (Exception ex)
                        {
                            // A file that can't be deleted is logged and skipped; the install goes
                            // on.
                            LogManager.GetLogger("MAPI").Warn($"Error deleting {oldFile}: {ex.Message}");
                        }
                    }
                });

                // Save PAF
                string paf_file = (isTrial ? "FREE_TRIAL_" : "") + addon.AddonUUid.Replace("-", "") + ".paf";
                // Example: UUID "ab-12" gives "ab12.paf", or "FREE_TRIAL_ab12.paf" for a trial.
                var addonFile = Path.Combine(addonPath, paf_file);
                await File.WriteAllBytesAsync(addonFile, addon.Pafcontent);
                addon.LocalAddon = new() { Header = await Task.Run(() => PAFHeader.Read(addonFile)), LocalPath = addonFile };
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the service can't build the purchase link; the
        /// error is logged at Debug level.
        /// </summary>
        public Uri GetAddonPurchaseUrl(MinionAddon addon)
        {
            try
            {
                return minionService.GetPurchaseUrl(addon.AddonUUid);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("MAPI").Debug(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Chooses the API host from the Region setting: 1, 3 and 0 each have their own host, and
        /// any other value falls back to the last one; Constants.StubUrl, when set, goes first.
        /// </summary>
        private string GetHost()
        {
            if (!string.IsNullOrEmpty(Constants.StubUrl))
                return Constants.StubUrl;
            if (DortaLorSettings.Instance.Region == (int)Constants.MinionRegion.HONGKONG)
                return "https://hk.api.service.example";
            else if (DortaLorSettings.Instance.Region == 3)
                return "https://asia.api.service.example";
            else if (DortaLorSettings.Instance.Region == (int)Constants.MinionRegion.EU)
                return "https://api.service.example";
            else
                return "https://us.api.service.example";
        }

        public async Task<MinionLoginResult> DoLoginAsync(string username, string password)
        {
            return await minionService.DoLoginAsync(username, password);
        }

        /// <summary>
        /// Copies stored Path and ExePath values onto the matching products by product Id; products
        /// with no stored entry keep their current settings.
        /// </summary>
        public void setSettings(IList<MinionProduct> prods, string settings)
        {
            if (prods == null || settings == null || settings.Length == 0) return;

            // The settings string must be in the format that getSettings writes through
            // SettingsHelper.
            Dictionary<string, ProductSettings> s = SettingsHelper.deserialize(settings);
            if (prods == null)
                return;
            foreach (var p in prods)
            {
                var key = p.Id.ToString();
                if (s.ContainsKey(key))
                {
                    p.Settings.Path = s[key].Path;
                    p.Settings.ExePath = s[key].ExePath;
                }
            }
        }

        /// <summary>
        /// Serializes each product's Settings keyed by its Id as a string; two products with the
        /// same Id make Dictionary.Add throw.
        /// </summary>
        public string getSettings(IList<MinionProduct> prods)
        {
            if (prods == null) return "";

            Dictionary<string, ProductSettings> s = new Dictionary<string, ProductSettings>();
            foreach (var p in prods)
            {
                var key = p.Id.ToString();
                s.Add(key, p.Settings);
            }

            return SettingsHelper.serialize(s);
        }

        public async Task<List<MinionProduct>> RetrieveProductListAsync()
        {
            return await minionService.GetMinionProductsAsync();
        }

        /// <summary>
        /// Builds the add-on catalogue by merging regular add-ons with beta versions, trial state,
        /// crypto-only flags and tags.
        /// </summary>
        public async Task<List<MinionAddon>> RetrieveAddonListAsync()
        {
            try
            {
                // All four requests start before any is awaited, so they run at the same time;
                // WhenAll then waits for them all.
                Task<IEnumerable<AddonTag>> tagsTask = minionService.GetTagsAsync();
                Task<IEnumerable<TrialInfo>> trialsTask = minionService.GetTrialsAsync();
                Task<List<MinionAddon>> regularAddonsTask = minionService.GetMinionAddonsAsync();
                // With beta add-ons turned off, an empty list stands in, so the merge below never
                // replaces anything.
                Task<List<MinionAddon>> betaAddonsTask = DortaLorSettings.Instance.UseBetaAddons ? minionService.GetMinionAddonsBetaAsync() : Task.FromResult(new List<MinionAddon>());
                await Task.WhenAll(tagsTask, trialsTask, regularAddonsTask, betaAddonsTask);

                var tags = await tagsTask;
                var trialsInfo = await trialsTask;
                var regularAddons = await regularAddonsTask;
                var betaAddons = await betaAddonsTask;

                var addons = new List<MinionAddon>();
                foreach (var addon in regularAddons)
                {
                    // A beta replaces the regular entry only when its UUID and product match and
                    // its version differs. If more than one beta matches, SingleOrDefault throws,
                    // and only HttpRequestException is caught below.
                    var beta = betaAddons.SingleOrDefault(p => p.AddonUUid == addon.AddonUUid && p.Product == addon.Product && p.Version != addon.Version);
                    var newAddon = beta ?? addon;
                    // Trial info and the crypto-only flag are looked up by the regular UUID, which
                    // always equals the beta's UUID when a beta is chosen.
                    newAddon.TrialInfo = trialsInfo.SingleOrDefault(p => p.AddonUUid == addon.AddonUUid);
                    newAddon.CryptoOnly = PaymentConstants.CryptoOnlyAddons.Contains(addon.AddonUUid);
                    // Tags are filtered lazily, so the filter runs over the fetched tag list each
                    // time Tags is enumerated.
                    newAddon.Tags = tags.Where(p => p.AddonUUid == newAddon.AddonUUid);
                    addons.Add(newAddon);
                }
                return addons;
            }
            catch (HttpRequestException httpException)
            {
                // A 400 or 401 response is treated as bad credentials: the saved sign-in is
                // cleared and the main window is closed. Any other HTTP status just gives an empty
                // list.
                if (httpException.StatusCode == HttpStatusCode.BadRequest)
                {
                    LogManager.GetLogger("MAPI").Error($"Error: {httpException.StatusCode} {Resources.HttpBadRequest}");
                    MessageBox.Show(Resources.HttpBadRequest, "DORTALOR");
                    ResetCredentials();
                    MainWindow.CloseDelegate(false);
                }
                else if (httpException.StatusCode == HttpStatusCode.Unauthorized)
                {
                    LogManager.GetLogger("MAPI").Error($"Error: {httpException.StatusCode} {Resources.HttpUnauthorized}");
                    MessageBox.Show(Resources.HttpUnauthorized, "DORTALOR");
                    ResetCredentials();
                    MainWindow.CloseDelegate(false);
                }
                return new List<MinionAddon>();
            }
        }

        public async Task PopulateProductIconAsync(MinionProduct p)
        {
            try
            {
                // On any failure the product keeps its previous icon.
                p.Icon = await minionService.GetProductIconAsync(p.Id, p.Name);
            }
            catch (Exception) { }
        }

        public async Task PopulateAddonIconAsync(MinionAddon addon)
        {
            try
            {
                addon.Icon = await minionService.GetAddonIconAsync(addon.AddonUUid);

            }
            catch { }
        }

        /// <summary>
        /// Returns an empty sequence instead of throwing; the cause is logged at Debug level.
        /// </summary>
        public async Task<IEnumerable<MinionKey>> RetrieveUserKeyList()
        {
            try
            {
                return await minionService.GetUserKeyList();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("MAPI").Debug(ex.ToString());
                return Enumerable.Empty<MinionKey>();
            }
        }

        public async Task<IEnumerable<UnactivatedMinionKey>> RetrieveUserUnactivatedKeyList()
        {
            try
            {
                return await minionService.GetUserUnactivatedKeyList();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("MAPI").Debug(ex.ToString());
                return Enumerable.Empty<UnactivatedMinionKey>();
            }
        }

        /// <summary>
        /// Never returns null: a null result or any exception gives an empty list. HTTP errors are
        /// not logged, but other errors are.
        /// </summary>
        public async Task<List<MinionAddonUUID>> GetDisabledAddonListAsync()
        {

            List<MinionAddonUUID> addonDisableList = null;
            try
            {
                addonDisableList = await minionService.GetDisabledAddonListAsync();
                addonDisableList ??= new List<MinionAddonUUID>();
            }
            catch (HttpRequestException) { }
            catch (Exception ex)
            {
                LogManager.GetLogger("MAPI").Debug(ex.ToString());
            }

            return addonDisableList ?? new List<MinionAddonUUID>();
        }

        /// <summary>
        /// This method clears saved username, password and tokens
        /// </summary>
        private void ResetCredentials()
        {
            DortaLorSettings.Instance.Signature = String.Empty;
            DortaLorSettings.Instance.UId = String.Empty;
            DortaLorSettings.Instance.Secret = String.Empty;
            DortaLorSettings.Instance.Username = String.Empty;
            DortaLorSettings.Instance.SaveSettings();
            minionService.Secret = string.Empty;
            minionService.Uid = string.Empty;
        }

        /// <summary>
        /// Synchronous. Returns the service's result, or false after telling the user why the key
        /// was rejected.
        /// </summary>
        public bool ActivateKeycode(string keycode)
        {
            try
            {
                return minionService.ActivateKeyCode(keycode);
            }
            catch (HttpRequestException requestException)
            {
                // A missing status code becomes 0 and falls to the default branch, which only
                // logs.
                switch ((int)requestException.StatusCode.GetValueOrDefault())
                {
                    case 421:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(Resources.KeyAlreadyActivated, "Error");
                        break;
                    case 422:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(Resources.KeyLocked, "Error");
                        break;
                    case 423:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(Resources.KeyNotFound, "Error");
                        break;
                    case 425:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(Resources.KeyError, "Error");
                        break;
                    default:
                        LogManager.GetLogger("MAPI").Debug(requestException.ToString());
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Release notes stay unchanged if fetching them fails.
        /// </summary>
        public async Task PopulateReleaseNotesAsync(MinionAddon addon)
        {
            try
            {
                addon.ReleaseNotes = await minionService.GetAddonReleaseNotesAsync(addon.AddonUUid);
            }
            catch (Exception)
            {
            }
        }

        public IEnumerable<MinionProductUpdate> GetProductsToUpdate(bool clearCache)
        {
            return minionService.GetProductsUpdates(clearCache);
        }

        /// <summary>
        /// An empty string means the checksum key could not be fetched, whatever the cause.
        /// </summary>
        public async Task<string> GetChecksumKeyAsync()
        {
            try
            {
                return await minionService.GetKeyChecksumAsync();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public async Task<IEnumerable<ProductKey>> GetProductsKeyAsync()
        {
            return await minionService.GetProductsKeyAsync();
        }

        /// <summary>
        /// Turns cart lines into an order and checks it out. Returns null after showing the
        /// service's error code when the order is refused.
        /// </summary>
        public async Task<OrderSummary> CheckoutOrder(IEnumerable<ShoppingCartItem> cartItems)
        {
            // OrderItems is a lazy Select, so the cart is read when the service enumerates the
            // order, not here.
            var order = new Order()
            {
                OrderItems = cartItems.Select(p => new OrderItem()
                {
                    ProductType = p.ProductType,
                    ProductId = p.ItemId,
                    Count = p.CanChangeQuantity ? p.Count : null,
                })
            };
            // Only OrderException is caught here and in the order methods below; other failures
            // reach the caller.
            try
            {
                return await minionService.CheckoutOrder(order);
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
            }
            return null;
        }

        /// <summary>
        /// On an order error the user sees the message and gets an empty list rather than null.
        /// </summary>
        public async Task<IEnumerable<OrderSummary>> GetOrderList()
        {
            try
            {
                return await minionService.GetOrderList();
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
                return Enumerable.Empty<OrderSummary>();
            }
        }

        public async Task<OrderSummary> GetOrder(int orderId)
        {
            try
            {
                return await minionService.GetOrder(orderId);
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
            }
            return null;
        }

        public async Task<PaymentResult> PayOrder(Payment payment)
        {
            try
            {
                return await minionService.PayOrder(payment);
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
            }
            return null;
        }

        public async Task<Order> CancelOrder(int orderId)
        {
            try
            {
                return await minionService.CancelOrder(orderId);
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
            }
            return null;
        }

        public async Task<IEnumerable<OrderKey>> GetKeysFromOrder(int orderId)
        {
            try
            {
                return await minionService.GetKeysFromOrder(orderId);
            }
            catch (OrderException ordEx)
            {
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(ordEx.Message, $"Error code {ordEx.ErrorCode}");
            }
            return null;
        }

        /// <summary>
        /// Fills in missing icons for all order lines at the same time; lines that already have an
        /// icon are skipped.
        /// </summary>
        public async Task PopulateOrderIconAsync(OrderSummaryModel order)
        {
            await Task.WhenAll(order.Items.Select(async (orderItem) =>
            {
                if (orderItem.Icon != null) return;
                // Some fixed product ids share the icon of one store product (7, 8 or 9); any
                // other id is used as an add-on UUID. A failed fetch is not caught and faults the
                // whole WhenAll.
                switch (orderItem.ProductId)
                {
                    case "2":
                    case "3":
                    case "4":
                    case "5": orderItem.Icon = await minionService.GetProductIconAsync((int)ProductEnum.GW2, "GW2 Minion 64"); break;
                    case "58":
                    case "59":
                    case "62":
                    case "6":
                    case "7":
                    case "8":
                    case "9": orderItem.Icon = await minionService.GetProductIconAsync((int)ProductEnum.FFXIV, "FFXIV Minion"); break;
                    case "64": orderItem.Icon = await minionService.GetProductIconAsync((int)ProductEnum.ESO, "ESO Minion"); break;
                    default: orderItem.Icon = await minionService.GetAddonIconAsync(orderItem.ProductId); break;
                }
            }));
        }

        /// <summary>
        /// Starts a trial, then reloads the full trial list so the add-on gets the server's new
        /// trial state.
        /// </summary>
        public async Task<TrialInfo> StartTrialAsync(MinionAddon addon)
        {
            try
            {
                await minionService.StartTrialAsync(addon.AddonUUid);
                var trialsInfo = await minionService.GetTrialsAsync();
                addon.TrialInfo = trialsInfo.SingleOrDefault(p => p.AddonUUid == addon.AddonUUid);
                // Null when the server lists no trial for this add-on; failures also return null,
                // logged under the "API" logger instead of "MAPI".
                return addon.TrialInfo;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("API").Warn($"Error starting trial for addon {addon.AddonUUid}: {ex.Message}");
            }
            return null;
        }
    }
}
