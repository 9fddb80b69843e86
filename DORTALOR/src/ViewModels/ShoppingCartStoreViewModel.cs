/*
 * Keeps the store's shopping cart as an observable list of items and derives the item count, total
 * price and crypto-only flag from it for the bindings. Every add, remove or clear on the list
 * raises change notifications for those derived values. Add-ons are added once per id, while
 * product keys stack by raising Count. Checkout uninstalls the cart's add-ons, sends the cart to
 * the add-on manager, hands the mapped order to the orders view model and empties the cart.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AutoMapper;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api.Model;
using DORTALOR.Models;

namespace DORTALOR.ViewModels;

public partial class ShoppingCartStoreViewModel : ObservableObject
{
    [ObservableProperty]
    private ObservableCollection<ShoppingCartItem> shoppingCartItems = new();

    public ShoppingCartStoreViewModel()
    {
        // The CollectionChanged handler is attached to this instance, so the derived properties
        // refresh on add, remove and clear.
        ShoppingCartItems = new ObservableCollection<ShoppingCartItem>();
        ShoppingCartItems.CollectionChanged += (s, e) => NotifyDependentProperties();
    }

    public bool CanCheckout => ShoppingCartItems.Any();

    /// <summary>
    /// Counts units, not rows: one key with Count 3 plus one add-on with Count 1 gives 4.
    /// </summary>
    public int TotalText => ShoppingCartItems?.Sum(p => p.Count) ?? 0;

    /// <summary>
    /// Sums each row's Price once, formatted with two decimals in the current culture: prices 4.5
    /// and 10 give "€14.50", or "14.50" if any item is crypto-only.
    /// </summary>
    public string TotalPrice =>
        (ShoppingCartItems.Any(p => p.CryptoOnly) ? "" : "€") +
        ShoppingCartItems?.Select(p => p.Price).Sum().ToString("F2");

    public bool CryptoOnly => ShoppingCartItems?.Any(p => p.CryptoOnly) ?? false;

    private void NotifyDependentProperties()
    {
        OnPropertyChanged(nameof(CanCheckout));
        OnPropertyChanged(nameof(TotalPrice));
        OnPropertyChanged(nameof(TotalText));
        OnPropertyChanged(nameof(CryptoOnly));
    }

    [RelayCommand] private void Remove(ShoppingCartItem item) => ShoppingCartItems.Remove(item);

    [RelayCommand]
    private async Task CheckoutOrder()
    {
        foreach (var item in ShoppingCartItems.Where(p => p.ProductType == "addon")) item.UninstallAddon();

        // The add-ons were uninstalled above, before the order is sent.
        var pendingOrder = await MinionAPI.MinionAddonManager.Instance.CheckoutOrder(ShoppingCartItems);
        var newOrder = App.mapper.Map<OrderSummaryModel>(pendingOrder);

        if (newOrder?.Header != null)
        {
            // This must run before the Clear below, which would empty the list it reads.
            newOrder.Header.CryptoOnly = ShoppingCartItems.Any(p => p.CryptoOnly);
            newOrder.Header.Expanded = true;

            var ordersViewModel = App.ServiceProvider.GetRequiredService<OrdersViewModel>();
            await ordersViewModel.AddOrder(newOrder);
            GoToOrderView();
        }

        // The cart is emptied even when no order header came back.
        ShoppingCartItems.Clear();
    }

    [RelayCommand]
    public void ReadTos(object parameter)
    {
        if (parameter is Uri uri)
            try
            {
                // Shell execution opens the link with the default browser instead of launching it
                // as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = uri.OriginalString,
                    UseShellExecute = true
                });
            }
            catch (System.Exception ex)
            {
                MessageBox.Show($"Failed to navigate: {ex.Message}", "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
    }

    public bool IsAddonInCart(string addonsUuId)
    {
        return ShoppingCartItems.Any(p => p.ItemId == addonsUuId);
    }

    public void AddAddonToCart(MinionAddon addon)
    {
        if (IsAddonInCart(addon.AddonUUid)) return;
        ShoppingCartItems.Add(new ShoppingCartItem(addon));
    }

    public void AddProductKeyToCart(ProductKey productKey)
    {
        // Matching ids stack, so each id has at most one row, which SingleOrDefault needs.
        var existingItem = ShoppingCartItems.SingleOrDefault(p => p.ItemId == productKey.Id);
        if (existingItem is not null)
        {
            existingItem.Count++;
            NotifyDependentProperties();
            return;
        }

        var newItem = new ShoppingCartItem(productKey);
        ShoppingCartItems.Add(newItem);
    }

    private void GoToOrderView()
    {
        var navigationService = App.ServiceProvider.GetRequiredService<Services.INavigationService>();
        navigationService.NavigateAsync("/Views/OrdersStoreView.xaml", "ContentFrame");
    }

    public void ClearShoppingCart()
    {
        ShoppingCartItems.Clear();
    }


    public void RemoveAddonFromCart(string addonUuid)
    {
        var cartItem = ShoppingCartItems.FirstOrDefault(i => i.ItemId == addonUuid);
        // A missing id leaves the cart unchanged.
        if (cartItem != null) ShoppingCartItems.Remove(cartItem);
    }

    public void UpdateCartForCryptoOnlyItems()
    {
        foreach (var item in ShoppingCartItems)
            if (item.CryptoOnly)
                item.MarkAsCrypto();
    }
}
