/*
 * Names the store's product ids 7, 8 and 9 by game.
 */
namespace DORTALOR.Api.Model
{
    public enum ProductEnum
    {
        GW2 = 7,
        FFXIV = 8,
        ESO = 9
    }
}
