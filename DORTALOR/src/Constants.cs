using System.IO;

namespace DORTALOR
{
    public static class Constants
    {
        /// <summary>
        /// DORTALOR_STUB_URL (for example http://127.0.0.1:5080) points the store API, the update
        /// hosts and the patcher URLs at the local stand-ins; unset, the code keeps its hosts.
        /// </summary>
        public static string StubUrl => Environment.GetEnvironmentVariable("DORTALOR_STUB_URL");

        public const string ApplicationName = "DORTALOR";

        public static readonly string StartupPath = AppContext.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>Folder of the profile and account files; tests may point it elsewhere.</summary>
        public static string SettingsPath = StartupPath;

        public static readonly string TempPath = Path.Combine(Path.GetTempPath(), "DORTALOR_Temp");

        public static readonly string TempUploadPath = Path.Combine(Path.GetTempPath(), "DORTALOR_Upload");

        /// <summary>Values are the stored Region numbers that MinionAddonManager.GetHost reads.</summary>
        public enum MinionRegion
        {
            EU = 0,
            HONGKONG = 1,
            US = 2
        }

        public enum MULTIBOXSTATUS
        {
            MBNOTCONNECTED,
            MBCONNECTING,
            MBCONNECTED,
            MBDISCONNECTED = MBNOTCONNECTED
        }

        /// <summary>The languages the first run and the settings page offer, code to name.</summary>
        public static readonly Dictionary<string, string> MinionLanguage = new()
        {
            { "en-US", "English" },
            { "de-DE", "Deutsch" },
            { "zh-CN", "中文" },
            { "ko-KR", "한국어" }
        };

        /// <summary>Bot folder below StartupPath per product id (7 GW2, 8 FFXIV, 9 ESO).</summary>
        public static readonly Dictionary<int, string> DefaultBotFolders = new()
        {
            { 7, "Bot_GW2" },
            { 8, "Bot_FFXIV" },
            { 9, "Bot_ESO" }
        };

        /// <summary>Registry key and value name that hold a product's game executable.</summary>
        public static readonly Dictionary<int, string> DefaultGameRegistryLinks = new()
        {
            { 7, @"HKEY_LOCAL_MACHINE\SOFTWARE\ArenaNet\Guild Wars 2\Path" }
        };

        /// <summary>The game names a key may carry, per product id.</summary>
        public static readonly Dictionary<int, string[]> ProductIDGameName = new()
        {
            { 7, new[] { "GW2" } },
            { 8, new[] { "FFXIV" } },
            { 9, new[] { "ESO" } }
        };

        public static string GetLauncherStatusFromGameStatus(DORTALOR.Core.Networking.Data.GameStatus status) => status switch
        {
            DORTALOR.Core.Networking.Data.GameStatus.GSLAUNCHING_ACCOUNT => "Launching game",
            DORTALOR.Core.Networking.Data.GameStatus.GSSTARTING_ACCOUNT => "Waiting for the bot",
            DORTALOR.Core.Networking.Data.GameStatus.GSRUNNING => "Running",
            DORTALOR.Core.Networking.Data.GameStatus.GSSTOPPING_ACCOUNT => "Stopping",
            DORTALOR.Core.Networking.Data.GameStatus.GSERROR_START => "Game could not be started",
            DORTALOR.Core.Networking.Data.GameStatus.GSERROR_ATTACH => "No running game to attach to",
            DORTALOR.Core.Networking.Data.GameStatus.GSERROR_FROZEN => "Game froze and was ended",
            _ => ""
        };
    }
}
