/*
 * Orders as the store API sends and returns them. OrderHeader and OrderSummaryItem carry the
 * launcher's display state too, since OrderSummaryModel shares them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DORTALOR.Core.Enum;
using Newtonsoft.Json;

namespace DORTALOR.Api.Model
{
    /// <summary>
    /// Body of CheckoutOrder; it is sent in camelCase, e.g. "orderItems", "productType".
    /// </summary>
    public class Order
    {
        public IEnumerable<OrderItem> OrderItems { get; set; }
    }

    public class OrderItem
    {
        public string ProductType { get; set; }
        public string ProductId { get; set; }
        /// <summary>
        /// Nullable, so a line can be sent with a null count.
        /// </summary>
        public int? Count { get; set; }
    }

    public class OrderSummary
    {
        public OrderHeader Header { get; set; }
        public List<OrderSummaryItem> Items { get; set; }
    }

    public partial class OrderHeader : ObservableObject
    {
        public int OrderId { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// Not JsonIgnored like the fields below, so it is read from the store's reply; the other
        /// observable fields hold display state only.
        /// </summary>
        [ObservableProperty]
        private PaymentStatusEnum currentPaymentStatus;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool orderProcessing;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool cryptoOnly;

        [ObservableProperty]
        [property: JsonIgnore]
        private bool expanded;
    }

    public partial class OrderSummaryItem : ObservableObject
    {
        public string ProductType { get; set; }
        public string ProductId { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
        public decimal Price { get; set; }

        [ObservableProperty]
        [property: JsonIgnore]
        private byte[] icon;
    }

    public class OrderKey
    {
        public string Key { get; set; }
    }

    public class Payment
    {
        /// <summary>
        /// PayOrder also uses this id to build its route.
        /// </summary>
        public int OrderId { get; set; }
        public int PaymentProvider { get; set; }
        public string PaymentOption { get; set; }
        public Uri RedirectUrl { get; set; }
    }

    public class PaymentResult
    {
        /// <summary>
        /// The payment as the store returns it, e.g. with its RedirectUrl.
        /// </summary>
        public Payment Payment { get; set; }
    }
}
