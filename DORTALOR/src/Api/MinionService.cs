/*
 * JSON client of the store API. Each request goes to the host that getHost gives at that moment
 * and, once signed in, carries the user id and secret as Basic credentials.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DORTALOR.Api.Model;
using DORTALOR.Core.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;

namespace DORTALOR.Api
{
    /// <summary>
    /// All instances share one HttpClient and one set of serializer settings. getHost is read again
    /// for every request, so a host change applies from the next call on. ReadAsync turns an error
    /// status into an exception. DoLoginAsync and GetMinionProductsAsync catch every exception and
    /// return null, and GetAddonContentAsync catches only HttpRequestException; every other member
    /// lets the exception reach its caller.
    /// </summary>
    public class MinionService : IMinionService
    {
        /// <summary>
        /// Used only for request bodies; responses are read with Json.NET's default settings.
        /// </summary>
        private static readonly JsonSerializerSettings camelCase = new() { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        /// <summary>
        /// The 30-second timeout covers every request, package downloads included.
        /// </summary>
        private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Func<string> getHost;
        /// <summary>
        /// Null until the first GetProductsUpdates call succeeds.
        /// </summary>
        private List<MinionProductUpdate> productUpdates;

        public string Uid { get; set; }
        public string Secret { get; set; }
        /// <summary>
        /// True only when both values are non-empty; DoLoginAsync sets them only when the store
        /// answers "ok".
        /// </summary>
        public bool LoggedIn => !string.IsNullOrEmpty(Uid) && !string.IsNullOrEmpty(Secret);

        public MinionService(Func<string> getHost)
        {
            this.getHost = getHost;
        }

        private HttpRequestMessage Request(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, getHost().TrimEnd('/') + path);
            // Before sign-in no Authorization header is sent, so the login request itself normally
            // goes without credentials.
            if (LoggedIn)
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Uid + ":" + Secret)));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, camelCase), Encoding.UTF8, "application/json");
            return request;
        }

        /// <summary>Throws OrderException for order routes, else HttpRequestException, on an error status.</summary>
        private static async Task<byte[]> ReadAsync(HttpResponseMessage response, bool order = false)
        {
            // The body is read before the status is checked, so on failure the store's error text
            // becomes the exception message.
            var bytes = await response.Content.ReadAsByteArrayAsync();
            if (response.IsSuccessStatusCode) return bytes;
            var message = Encoding.UTF8.GetString(bytes);
            // OrderException receives the numeric status, e.g. 404; other routes get
            // HttpRequestException with StatusCode set.
            if (order) throw new OrderException((int)response.StatusCode, message);
            throw new HttpRequestException(message, null, response.StatusCode);
        }

        private async Task<byte[]> SendAsync(HttpMethod method, string path, object body = null, bool order = false)
        {
            using var response = await client.SendAsync(Request(method, path, body));
            return await ReadAsync(response, order);
        }

        private async Task<T> GetAsync<T>(string path, HttpMethod method = null, object body = null, bool order = false)
        {
            // A null method means GET.
            var bytes = await SendAsync(method ?? HttpMethod.Get, path, body, order);
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }

        private T Get<T>(string path, HttpMethod method = null, object body = null)
        {
            // Blocks the calling thread for the whole request. Errors always come back as
            // HttpRequestException, because order is never passed here.
            using var response = client.Send(Request(method ?? HttpMethod.Get, path, body));
            var bytes = ReadAsync(response).GetAwaiter().GetResult();
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }

        /// <summary>Null when the store cannot be reached; a refused sign-in comes back with its result.</summary>
        public async Task<MinionLoginResult> DoLoginAsync(string username, string password)
        {
            try
            {
                // Unlike the other calls, this one skips ReadAsync, so a refused sign-in is still
                // parsed and returned to the caller instead of thrown.
                using var response = await client.SendAsync(Request(HttpMethod.Post, "/api/login", new { username, password }));
                var result = JsonConvert.DeserializeObject<MinionLoginResult>(await response.Content.ReadAsStringAsync());
                // Credentials are stored only for "ok"; a body that deserializes to null also ends
                // up returning null.
                if (result?.result == "ok")
                {
                    Uid = result.id;
                    Secret = result.secret;
                }
                return result;
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller just sees null.
                LogManager.GetLogger("API").Error($"Login failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>Null when the store refuses the credentials or cannot be reached.</summary>
        public async Task<List<MinionProduct>> GetMinionProductsAsync()
        {
            try
            {
                // Any failure, a refused request or a network error alike, comes back as null.
                return await GetAsync<List<MinionProduct>>("/api/products");
            }
            catch (Exception ex)
            {
                LogManager.GetLogger("API").Error($"Product list failed: {ex.Message}");
                return null;
            }
        }

        public Task<List<MinionAddon>> GetMinionAddonsAsync() => GetAsync<List<MinionAddon>>("/api/addons");
        public Task<List<MinionAddon>> GetMinionAddonsBetaAsync() => GetAsync<List<MinionAddon>>("/api/addons/beta");
        public async Task<IEnumerable<AddonTag>> GetTagsAsync() => await GetAsync<List<AddonTag>>("/api/tags");
        public async Task<IEnumerable<TrialInfo>> GetTrialsAsync() => await GetAsync<List<TrialInfo>>("/api/trials");
        /// <summary>
        /// The response body is discarded; an error status still throws.
        /// </summary>
        public Task StartTrialAsync(string addonUuid) => SendAsync(HttpMethod.Post, $"/api/trials/{addonUuid}");

        /// <summary>Null when the store refuses the package (not owned, no trial).</summary>
        public async Task<byte[]> GetAddonContentAsync(string addonUuid, int productId, bool is64, bool isBeta, bool isTrial)
        {
            try
            {
                // Booleans go into the query through ToString, e.g.
                // product=7&x64=True&beta=False&trial=False.
                return await SendAsync(HttpMethod.Get, $"/api/addons/{addonUuid}/content?product={productId}&x64={is64}&beta={isBeta}&trial={isTrial}");
            }
            catch (HttpRequestException ex)
            {
                LogManager.GetLogger("API").Warn($"Add-on {addonUuid} refused: {ex.StatusCode} {ex.Message}");
                return null;
            }
        }

        public Task<byte[]> GetProductIconAsync(int productId, string productName) => SendAsync(HttpMethod.Get, $"/api/products/{productId}/icon");
        public Task<byte[]> GetAddonIconAsync(string addonUuid) => SendAsync(HttpMethod.Get, $"/api/addons/{addonUuid}/icon");
        public Task<List<string>> GetAddonReleaseNotesAsync(string addonUuid) => GetAsync<List<string>>($"/api/addons/{addonUuid}/releasenotes");
        public Uri GetPurchaseUrl(string addonUuid) => new Uri($"{getHost().TrimEnd('/')}/store/addon/{addonUuid}");
        public Task<List<MinionAddonUUID>> GetDisabledAddonListAsync() => GetAsync<List<MinionAddonUUID>>("/api/addons/disabled");

        public IEnumerable<MinionProductUpdate> GetProductsUpdates(bool clearCache)
        {
            // If the fetch throws, nothing is assigned, so any earlier cached list stays in place.
            if (clearCache || productUpdates == null)
                productUpdates = Get<List<MinionProductUpdate>>("/api/products/updates");
            return productUpdates;
        }

        public async Task<IEnumerable<MinionKey>> GetUserKeyList() => await GetAsync<List<MinionKey>>("/api/keys");
        public async Task<IEnumerable<UnactivatedMinionKey>> GetUserUnactivatedKeyList() => await GetAsync<List<UnactivatedMinionKey>>("/api/keys/unactivated");
        /// <summary>
        /// A synchronous POST; the response body is parsed as a JSON boolean.
        /// </summary>
        public bool ActivateKeyCode(string keycode) => Get<bool>("/api/keys/activate", HttpMethod.Post, new { keycode });
        public async Task<IEnumerable<ProductKey>> GetProductsKeyAsync() => await GetAsync<List<ProductKey>>("/api/productkeys");
        /// <summary>
        /// The checksum comes back as raw UTF-8 text, with no JSON parsing.
        /// </summary>
        public async Task<string> GetKeyChecksumAsync() => Encoding.UTF8.GetString(await SendAsync(HttpMethod.Get, "/api/keys/checksum"));

        /// <summary>
        /// Every order route passes order: true, so its error statuses arrive as OrderException.
        /// </summary>
        public Task<OrderSummary> CheckoutOrder(Order order) => GetAsync<OrderSummary>("/api/orders", HttpMethod.Post, order, true);
        public async Task<IEnumerable<OrderSummary>> GetOrderList() => await GetAsync<List<OrderSummary>>("/api/orders", order: true);
        public Task<OrderSummary> GetOrder(int orderId) => GetAsync<OrderSummary>($"/api/orders/{orderId}", order: true);
        /// <summary>
        /// The order id is taken from the payment for the route, and the whole payment is also sent
        /// as the body.
        /// </summary>
        public Task<PaymentResult> PayOrder(Payment payment) => GetAsync<PaymentResult>($"/api/orders/{payment.OrderId}/pay", HttpMethod.Post, payment, true);
        /// <summary>
        /// A POST with no body; the reply is parsed as an Order.
        /// </summary>
        public Task<Order> CancelOrder(int orderId) => GetAsync<Order>($"/api/orders/{orderId}/cancel", HttpMethod.Post, order: true);
        public async Task<IEnumerable<OrderKey>> GetKeysFromOrder(int orderId) => await GetAsync<List<OrderKey>>($"/api/orders/{orderId}/keys", order: true);
    }
}
