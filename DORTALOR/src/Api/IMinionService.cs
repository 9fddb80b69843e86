/*
 * Declares the store client that the launcher calls for everything it needs from the store:
 * sign-in, the product and add-on catalogue, trials, add-on packages, icons and release notes,
 * keys, and orders with payment. Uid and Secret hold the credentials that a successful sign-in
 * stores. Most members return tasks, but GetPurchaseUrl, GetProductsUpdates and ActivateKeyCode
 * return their results directly, so a caller gets their value without awaiting.
 */
using System.Net.Http;
using DORTALOR.Api.Model;

namespace DORTALOR.Api
{
    /// <summary>
    /// The store API: sign-in, catalogue, add-on files, keys, trials and orders. Error statuses
    /// come back as HttpRequestException (with StatusCode) or, for orders, OrderException.
    /// </summary>
    public interface IMinionService
    {
        /// <summary>
        /// Filled by DoLoginAsync on an accepted sign-in; a caller may also set it directly to
        /// restore saved credentials.
        /// </summary>
        string Uid { get; set; }
        string Secret { get; set; }
        bool LoggedIn { get; }

        Task<MinionLoginResult> DoLoginAsync(string username, string password);
        Task<List<MinionProduct>> GetMinionProductsAsync();
        Task<List<MinionAddon>> GetMinionAddonsAsync();
        Task<List<MinionAddon>> GetMinionAddonsBetaAsync();
        Task<IEnumerable<AddonTag>> GetTagsAsync();
        Task<IEnumerable<TrialInfo>> GetTrialsAsync();
        Task StartTrialAsync(string addonUuid);
        Task<byte[]> GetAddonContentAsync(string addonUuid, int productId, bool is64, bool isBeta, bool isTrial);
        Task<byte[]> GetProductIconAsync(int productId, string productName);
        Task<byte[]> GetAddonIconAsync(string addonUuid);
        Task<List<string>> GetAddonReleaseNotesAsync(string addonUuid);
        Uri GetPurchaseUrl(string addonUuid);
        Task<List<MinionAddonUUID>> GetDisabledAddonListAsync();
        /// <summary>
        /// clearCache true fetches the list again; false returns the list an earlier call kept, if
        /// there is one.
        /// </summary>
        IEnumerable<MinionProductUpdate> GetProductsUpdates(bool clearCache);
        Task<IEnumerable<MinionKey>> GetUserKeyList();
        Task<IEnumerable<UnactivatedMinionKey>> GetUserUnactivatedKeyList();
        bool ActivateKeyCode(string keycode);
        Task<IEnumerable<ProductKey>> GetProductsKeyAsync();
        Task<string> GetKeyChecksumAsync();
        Task<OrderSummary> CheckoutOrder(Order order);
        Task<IEnumerable<OrderSummary>> GetOrderList();
        Task<OrderSummary> GetOrder(int orderId);
        Task<PaymentResult> PayOrder(Payment payment);
        Task<Order> CancelOrder(int orderId);
        Task<IEnumerable<OrderKey>> GetKeysFromOrder(int orderId);
    }
}
