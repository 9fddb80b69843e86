/*
 * Keys the store lists for the user: activated keys with game, expiry and an expired flag, and
 * unactivated keys with product and order date.
 */
namespace DORTALOR.Api.Model
{
    public class MinionKey
    {
        public string keycode { get; set; }
        public string game { get; set; }
        public DateTime? expirationDate { get; set; }
        public bool isExpired { get; set; }
    }

    public class UnactivatedMinionKey
    {
        public string Key { get; set; }
        public string Product { get; set; }
        public DateTime OrderDate { get; set; }
    }
}
