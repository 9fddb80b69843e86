/*
 * Run state of a launcher account's game: set by the launcher while it launches, starts and stops
 * the game, and by the bot's status datagrams while it runs. The GSERROR values are kept as
 * LauncherAccount.LastError.
 */
namespace DORTALOR.Core.Networking.Data;

public enum GameStatus
{
    GSNONE = 0,
    GSLAUNCHING_ACCOUNT = 1,
    GSSTARTING_ACCOUNT = 2,
    GSRUNNING = 3,
    GSSTOPPING_ACCOUNT = 4,
    GSERROR_START = 10,
    GSERROR_ATTACH = 11,
    GSERROR_FROZEN = 12
}
