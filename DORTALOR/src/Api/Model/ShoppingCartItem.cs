/*
 * A cart line: an add-on (once) or a product key (Count may grow). Price is the line's total.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DORTALOR.Api.Model
{
    public partial class ShoppingCartItem : ObservableObject
    {
        private readonly MinionAddon addon;

        public string ProductType { get; }
        public string ItemId { get; }
        public string Name { get; }
        public byte[] Icon { get; }
        public decimal UnitPrice { get; }
        public bool CanChangeQuantity { get; }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Price))]
        private int count = 1;

        [ObservableProperty]
        private bool cryptoOnly;

        public decimal Price => UnitPrice * Count;

        public ShoppingCartItem(MinionAddon addon)
        {
            this.addon = addon;
            ProductType = "addon";
            ItemId = addon.AddonUUid;
            Name = addon.Name;
            Icon = addon.Icon;
            UnitPrice = addon.Price;
            CryptoOnly = addon.CryptoOnly;
        }

        public ShoppingCartItem(ProductKey key)
        {
            ProductType = "key";
            ItemId = key.Id;
            Name = key.Product + " " + key.Description;
            Icon = key.Icon;
            UnitPrice = key.Price;
            CanChangeQuantity = true;
        }

        /// <summary>Removes a trial or free copy of the add-on before it is bought.</summary>
        public void UninstallAddon() => addon?.Uninstall();

        public void MarkAsCrypto() => CryptoOnly = true;
    }
}
