/*
 * Names the crypto-currencies by ticker code and holds the set of add-ons that can only be paid in
 * crypto.
 */
namespace DORTALOR.Core.Constants
{
    public static class PaymentConstants
    {
        public const string Litecoin = "LTC";
        public const string Ripple = "XRP";
        public const string Ether = "ETH";
        public const string Monero = "XMR";
        public const string BitcoinCash = "BCH";

        /// <summary>UUIDs of add-ons sold for crypto-currency only.</summary>
        public static readonly HashSet<string> CryptoOnlyAddons = new();
    }
}
