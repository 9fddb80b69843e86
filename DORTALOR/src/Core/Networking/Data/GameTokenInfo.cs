/*
 * The game login token last handed to an account's game (LauncherAccount.LastGameToken).
 */
namespace DORTALOR.Core.Networking.Data;

public class GameTokenInfo
{
}
