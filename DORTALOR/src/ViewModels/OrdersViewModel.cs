/*
 * Loads the user's recent orders into an observable list, starts payments through several
 * providers, and tracks orders that await payment using a five-second timer. Each payment command
 * sends a Payment to MinionAddonManager.PayOrder, flags the order as processing, registers its id
 * with a deadline in ordersProcessing, and opens the returned redirect URL. The timer tick polls
 * each registered order until it reaches a final status or its deadline passes. When an order
 * completes, its add-ons are installed and the StoreViewModel product data is refreshed. Cancel,
 * Refresh and CancelRefresh let the user change this tracking by hand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DORTALOR.Api.Model;
using DORTALOR.Core.Constants;
using DORTALOR.Core.Enum;
using DORTALOR.Models;
using MinionAPI;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace DORTALOR.ViewModels
{
    public partial class OrdersViewModel : ObservableObject
    {
        private readonly DispatcherTimer orderDispatcherTimer;
        /// <summary>
        /// Maps an order id to the local time after which polling for it stops; AddOrderToProcess
        /// and CancelRefresh write it, and the timer tick reads and prunes it.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> ordersProcessing = new ConcurrentDictionary<int, DateTime>();
        /// <summary>
        /// Added to DateTime.Now when an order is registered, so an order is polled for at most
        /// five minutes, which is about 60 ticks at the five-second interval.
        /// </summary>
        private readonly int processingOrderDuration = 5; // minutes

        public OrdersViewModel()
        {
            // Created but not started here; AddOrderToProcess starts it when the first order is
            // registered, and the tick returns early whenever nothing is tracked.
            orderDispatcherTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5),
            };
            orderDispatcherTimer.Tick += OrderDispatcherTimer_Tick;

            // Not awaited, so the constructor returns while Orders is still null; AddOrder ignores
            // new orders until the load has finished or failed.
            InitializeAsync();
        }

        /// <summary>
        /// The generated Orders property raises a change notification when InitializeAsync assigns
        /// the whole collection; the ObservableCollection itself signals later inserts.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<OrderSummaryModel> orders;

        [RelayCommand]
        private async Task PurchaseBoleto(OrderSummaryModel order)
        {
            await PurchasePayssion(order, "boleto_br");
        }

        [RelayCommand]
        private async Task PurchaseUnionpay(OrderSummaryModel order)
        {
            await PurchasePayssion(order, "unionpay_cn");
        }

        /// <summary>
        /// Shared by the boleto and unionpay commands, where option is the provider's payment
        /// option string. The order is flagged and tracked after PayOrder returns even if it
        /// returns null, so polling still starts when no browser page opens.
        /// </summary>
        private async Task PurchasePayssion(OrderSummaryModel order, string option)
        {
            var payment = new Api.Model.Payment
            {
                OrderId = order.Header.OrderId,
                PaymentOption = option,
                PaymentProvider = 2
            };

            var payOrder = await MinionAddonManager.Instance.PayOrder(payment);

            order.Header.OrderProcessing = true;
            AddOrderToProcess(order.Header.OrderId);
            if (payOrder != null)
            {
                // UseShellExecute makes the operating system open the URL with its default handler
                // instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = payOrder.Payment.RedirectUrl.ToString(),
                    UseShellExecute = true
                });
            }
        }

        [RelayCommand]
        private async Task PurchaseLTC(OrderSummaryModel order)
        {
            await PurchaseCryptoCurrency(order, PaymentConstants.Litecoin);
        }

        [RelayCommand]
        private async Task PurchaseXRP(OrderSummaryModel order)
        {
            await PurchaseCryptoCurrency(order, PaymentConstants.Ripple);
        }

        [RelayCommand]
        private async Task PurchaseETH(OrderSummaryModel order)
        {
            await PurchaseCryptoCurrency(order, PaymentConstants.Ether);
        }

        [RelayCommand]
        private async Task PurchaseXMR(OrderSummaryModel order)
        {
            await PurchaseCryptoCurrency(order, PaymentConstants.Monero);
        }

        [RelayCommand]
        private async Task PurchaseBCC(OrderSummaryModel order)
        {
            await PurchaseCryptoCurrency(order, PaymentConstants.BitcoinCash);
        }

        /// <summary>
        /// Same flow as PurchasePayssion, but it uses provider 1 and sets no payment option.
        /// </summary>
        [RelayCommand]
        private async Task PurchaseG2S(OrderSummaryModel order)
        {
            var payment = new Api.Model.Payment
            {
                OrderId = order.Header.OrderId,
                PaymentProvider = 1
            };

            var payOrder = await MinionAddonManager.Instance.PayOrder(payment);

            order.Header.OrderProcessing = true;
            AddOrderToProcess(order.Header.OrderId);
            if (payOrder != null)
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = payOrder.Payment.RedirectUrl.ToString(),
                    UseShellExecute = true
                });
            }
        }

        /// <summary>
        /// Re-fetches the order after cancelling and maps it onto the existing model instance, so
        /// the bound item updates in place rather than being replaced in Orders.
        /// </summary>
        [RelayCommand]
        private async Task Cancel(OrderSummaryModel order)
        {
            await MinionAddonManager.Instance.CancelOrder(order.Header.OrderId);
            var actualOrder = await MinionAddonManager.Instance.GetOrder(order.Header.OrderId);
            App.mapper.Map<OrderSummary, OrderSummaryModel>(actualOrder, order);
        }

        /// <summary>
        /// Stops tracking by hand: it clears the flag and drops the id so later ticks skip it;
        /// removing an id that is not tracked has no effect.
        /// </summary>
        [RelayCommand]
        private void CancelRefresh(OrderSummaryModel order)
        {
            order.Header.OrderProcessing = false;
            ordersProcessing.TryRemove(order.Header.OrderId, out _);
        }

        [RelayCommand]
        private void Refresh(OrderSummaryModel order)
        {
            order.Header.OrderProcessing = true;
            AddOrderToProcess(order.Header.OrderId);
        }

        /// <summary>
        /// Joins the keys one per line, so keys A and B become A, a newline, then B.
        /// </summary>
        [RelayCommand]
        private async Task CopyKeysToClipboard(OrderSummaryModel order)
        {
            var keys = await MinionAddonManager.Instance.GetKeysFromOrder(order.Header.OrderId);

            Clipboard.SetText(string.Join(Environment.NewLine, keys.Select(p => p.Key)));
        }

        /// <summary>
        /// Runs on the UI thread every five seconds. Expired entries are collected without a fetch;
        /// every other entry is fetched and its status is copied onto the matching item in Orders.
        /// </summary>
        private async void OrderDispatcherTimer_Tick(object sender, EventArgs e)
        {
            var toRemove = new List<int>();
            bool orderProcessed = false;

            if (!ordersProcessing.Any())
            {
                return;
            }

            // Paused until this tick has finished, so a slow fetch or install never lets the next
            // tick handle the same order again.
            orderDispatcherTimer.Stop();
            foreach (var orderProcessing in ordersProcessing)
            {
                // An order registered at time t stops being polled, and shows as no longer
                // processing, on the first tick after t plus five minutes.
                if (orderProcessing.Value < DateTime.Now)
                {
                    Orders.Single(p => p.Header.OrderId == orderProcessing.Key).Header.OrderProcessing = false;
                    toRemove.Add(orderProcessing.Key);
                    continue;
                }

                var order = await MinionAddonManager.Instance.GetOrder(orderProcessing.Key);
                // Single needs exactly one item in Orders with this id.
                var actualOrder = Orders.Single(p => p.Header.OrderId == order.Header.OrderId);
                actualOrder.Header.CurrentPaymentStatus = order.Header.CurrentPaymentStatus;

                // These four statuses are final; any other status leaves the order tracked for the
                // next tick.
                if (order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_COMPLETED ||
                    order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_CANCELED ||
                    order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_EXPIRED ||
                    order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_LINK_FAILED)
                {
                    // Makes sure product data is refreshed only once after the loop, however many
                    // orders finished in this tick.
                    orderProcessed = true;

                    toRemove.Add(orderProcessing.Key);
                    actualOrder.Header.OrderProcessing = false;
                    if (order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_COMPLETED)
                    {
                        // Only items whose ProductType is "addon" are matched by UUID against the
                        // store's add-ons; items without a match are skipped.
                        foreach (var item in order.Items.Where(p => p.ProductType == "addon"))
                        {
                            var addon = App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts
                                .SelectMany(product => product.Addons).SingleOrDefault(p => p.AddonUUid == item.ProductId);
                            if (addon != null)
                            {
                                // Records today's short date as the start date, then installs into
                                // the path from the parent product's settings.
                                addon.StartDate = DateTime.Now.ToShortDateString();
                                await MinionAddonManager.Instance.InstallAddonAsync(addon, addon.ParentProduct.Settings.Path);
                            }
                        }
                    }
                }
            }

            // Finished and expired ids are removed only after every entry has been visited.
            foreach (var remove in toRemove)
            {
                ordersProcessing.TryRemove(remove, out _);
            }

            if (orderProcessed)
            {
                await App.ServiceProvider.GetRequiredService<StoreViewModel>().UpdateProductDataAsync();
            }
            orderDispatcherTimer.Start();
        }

        /// <summary>
        /// Registering an id that is already tracked keeps its original deadline, so Refresh does
        /// not extend it.
        /// </summary>
        private void AddOrderToProcess(int orderId)
        {
            if (!ordersProcessing.ContainsKey(orderId))
            {
                ordersProcessing.TryAdd(orderId, DateTime.Now.AddMinutes(processingOrderDuration));
            }

            //start timer in case it's stopped
            if (!orderDispatcherTimer.IsEnabled)
            {
                orderDispatcherTimer.Start();
            }
        }

        /// <summary>
        /// Inserts at index 0 so the newest order comes first, matching the descending order built
        /// by InitializeAsync.
        /// </summary>
        public async Task AddOrder(OrderSummaryModel orderModel)
        {
            if (Orders != null)
            {
                await MinionAddonManager.Instance.PopulateOrderIconAsync(orderModel);
                Orders.Insert(0, orderModel);
            }
        }

        /// <summary>
        /// Drops cancelled and expired orders, keeps the 15 highest order ids, maps them to models
        /// and adjusts each one before publishing.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                var orders = await MinionAddonManager.Instance.GetOrderList();
                // History is limited to the 15 most recent orders
                orders = orders.Where(p => p.Header.CurrentPaymentStatus != PaymentStatusEnum.PAYMENT_CANCELED && p.Header.CurrentPaymentStatus != PaymentStatusEnum.PAYMENT_EXPIRED)
                    .OrderByDescending(p => p.Header.OrderId).Take(15);

                var ordersModel = App.mapper.Map<IEnumerable<OrderSummary>, IList<OrderSummaryModel>>(orders);
                foreach (var order in ordersModel)
                {
                    // CryptoOnly is true when the ProductId of any item is in
                    // PaymentConstants.CryptoOnlyAddons.
                    order.Header.CryptoOnly = order.Items.Any(p => PaymentConstants.CryptoOnlyAddons.Contains(p.ProductId));
                    // Orders whose refund failed or was cancelled are shown as completed.
                    if (order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_REFUND_FAILED ||
                        order.Header.CurrentPaymentStatus == PaymentStatusEnum.PAYMENT_REFUND_CANCELED)
                    {
                        order.Header.CurrentPaymentStatus = PaymentStatusEnum.PAYMENT_COMPLETED;
                    }
                    await MinionAddonManager.Instance.PopulateOrderIconAsync(order);
                }

                var firstOrder = ordersModel.FirstOrDefault();
                if (firstOrder != null)
                {
                    // Only the newest order starts expanded.
                    firstOrder.Header.Expanded = true;
                }

                // Assigned once at the end, so the view never sees a partly filled collection.
                Orders = new ObservableCollection<OrderSummaryModel>(ordersModel);
            }
            catch (Exception ex)
            {
                // A failed load is logged and leaves an empty list, so orders placed later are
                // still shown.
                LogManager.GetLogger("Store").Error($"Unable to load the order list: {ex}");
                Orders = new ObservableCollection<OrderSummaryModel>();
            }
        }

        /// <summary>
        /// Unlike the other payment paths, this one sets the processing flag before calling
        /// PayOrder, so the flag is already shown while the request is running.
        /// </summary>
        private async Task PurchaseCryptoCurrency(OrderSummaryModel order, string option)
        {
            order.Header.OrderProcessing = true;

            var payment = new Api.Model.Payment
            {
                OrderId = order.Header.OrderId,
                PaymentOption = option,
                PaymentProvider = 3
            };

            var payOrder = await MinionAddonManager.Instance.PayOrder(payment);

            AddOrderToProcess(order.Header.OrderId);

            if (payOrder != null)
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = payOrder.Payment.RedirectUrl.ToString(),
                    UseShellExecute = true
                });
            }
        }
    }
}
