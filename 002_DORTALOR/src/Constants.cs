namespace DORTALOR
{
    public static class Constants
    {
        /// <summary>
        /// DORTALOR_STUB_URL (for example http://127.0.0.1:5080) points the store API, the update
        /// hosts and the patcher URLs at the local stand-ins; unset, the code keeps its hosts.
        /// </summary>
        public static string StubUrl => Environment.GetEnvironmentVariable("DORTALOR_STUB_URL");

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
