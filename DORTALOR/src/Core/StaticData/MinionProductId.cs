/*
 * Maps each product id (7, 8, 9) to the bot's display name.
 */
namespace DORTALOR.Core.StaticData
{
    public static class MinionProductId
    {
        public static readonly Dictionary<int, string> MinionProductName = new()
        {
            { 7, "GW2 Minion" },
            { 8, "FFXIV Minion" },
            { 9, "ESO Minion" }
        };
    }
}
