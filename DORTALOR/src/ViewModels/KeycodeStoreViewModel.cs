/*
 * Loads purchasable product keys, groups them by product name into ProductKeyModel entries for
 * display, and hands a chosen key to the shopping cart view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MinionAPI;
using DORTALOR.Api.Model;
using DORTALOR.Core.StaticData;
using DORTALOR.Models;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DORTALOR.ViewModels;

public partial class KeycodeStoreViewModel : ObservableObject
{
    [ObservableProperty]
    private IList<ProductKeyModel> productKeys;

    public KeycodeStoreViewModel()
    {
        ProductKeys = new List<ProductKeyModel>();
    }

    [RelayCommand]
    private void AddToCart(ProductKey productKey)
    {
        // GetRequiredService throws if no ShoppingCartStoreViewModel is registered with
        // App.ServiceProvider.
        App.ServiceProvider.GetRequiredService<ShoppingCartStoreViewModel>().AddProductKeyToCart(productKey); 
    }

    public async Task InitializeProductKeysAsync()
    {
        // A new list on each call keeps repeated loads from appending duplicate groups.
        ProductKeys = new List<ProductKeyModel>();

        var groupedKeys = (await MinionAddonManager.Instance.GetProductsKeyAsync())
            .GroupBy(p => p.Product);

        foreach (var item in groupedKeys)
        {
            // Icon and product id come from the group's first key; on a lookup miss name stays
            // null and the group's product name is shown instead.
            MinionProductId.MinionProductName.TryGetValue(item.First().ProductId, out var name);
            ProductKeys.Add(new ProductKeyModel()
            {
                Product = new ProductModel()
                {
                    Icon = item.First().Icon,
                    Name = item.Key,
                    MinionProductName = name ?? item.Key
                },
                Keys = new List<ProductKey>(item)
            });
        }
        // The groups went into a list the view already holds; a new one makes it read them.
        ProductKeys = new List<ProductKeyModel>(ProductKeys);
    }
}
