// The language strings of the launcher, read from Resources.resx and its de-DE, zh-CN and ko-KR
// satellites for Culture (set by App.SetLanguage) or the current UI culture.
using System.Globalization;
using System.Resources;

namespace DORTALOR.Core.Resources.Languages
{
    public class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("DORTALOR.Core.Resources.Languages.Resources", typeof(Resources).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string ActivateKeycode => ResourceManager.GetString("ActivateKeycode", Culture);
        public static string AddAllowedIP => ResourceManager.GetString("AddAllowedIP", Culture);
        public static string AddSchedule => ResourceManager.GetString("AddSchedule", Culture);
        public static string All => ResourceManager.GetString("All", Culture);
        public static string AllFilter => ResourceManager.GetString("AllFilter", Culture);
        public static string Attach => ResourceManager.GetString("Attach", Culture);
        public static string BasicInformation => ResourceManager.GetString("BasicInformation", Culture);
        public static string CannotUpdate => ResourceManager.GetString("CannotUpdate", Culture);
        public static string Cart => ResourceManager.GetString("Cart", Culture);
        public static string CheckingForUpdates => ResourceManager.GetString("CheckingForUpdates", Culture);
        public static string ColorDark => ResourceManager.GetString("ColorDark", Culture);
        public static string ColorLight => ResourceManager.GetString("ColorLight", Culture);
        public static string ConfirmKeycode => ResourceManager.GetString("ConfirmKeycode", Culture);
        public static string CoundNotFindProductSettings => ResourceManager.GetString("CoundNotFindProductSettings", Culture);
        public static string EditAllowedIP => ResourceManager.GetString("EditAllowedIP", Culture);
        public static string EditSchedule => ResourceManager.GetString("EditSchedule", Culture);
        public static string Error => ResourceManager.GetString("Error", Culture);
        public static string FillAllBasicInfo => ResourceManager.GetString("FillAllBasicInfo", Culture);
        public static string FontLarge => ResourceManager.GetString("FontLarge", Culture);
        public static string FontSmall => ResourceManager.GetString("FontSmall", Culture);
        public static string FreeFilter => ResourceManager.GetString("FreeFilter", Culture);
        public static string GameExecutable => ResourceManager.GetString("GameExecutable", Culture);
        public static string Help => ResourceManager.GetString("Help", Culture);
        public static string HiddenFilter => ResourceManager.GetString("HiddenFilter", Culture);
        public static string HttpBadRequest => ResourceManager.GetString("HttpBadRequest", Culture);
        public static string HttpUnauthorized => ResourceManager.GetString("HttpUnauthorized", Culture);
        public static string InstallBot => ResourceManager.GetString("InstallBot", Culture);
        public static string InstalledFilter => ResourceManager.GetString("InstalledFilter", Culture);
        public static string IsCurrentlyNotInstalled => ResourceManager.GetString("IsCurrentlyNotInstalled", Culture);
        public static string IsWrong => ResourceManager.GetString("IsWrong", Culture);
        public static string KeyAlreadyActivated => ResourceManager.GetString("KeyAlreadyActivated", Culture);
        public static string KeyError => ResourceManager.GetString("KeyError", Culture);
        public static string KeyLocked => ResourceManager.GetString("KeyLocked", Culture);
        public static string KeyNotFound => ResourceManager.GetString("KeyNotFound", Culture);
        public static string LoadingSettings => ResourceManager.GetString("LoadingSettings", Culture);
        public static string Login => ResourceManager.GetString("Login", Culture);
        public static string LoginFailed => ResourceManager.GetString("LoginFailed", Culture);
        public static string LoginInProgress => ResourceManager.GetString("LoginInProgress", Culture);
        public static string LoginSuccessfull => ResourceManager.GetString("LoginSuccessfull", Culture);
        public static string Logs => ResourceManager.GetString("Logs", Culture);
        public static string MainCategory => ResourceManager.GetString("MainCategory", Culture);
        public static string MainCategoryDesc => ResourceManager.GetString("MainCategoryDesc", Culture);
        public static string Name => ResourceManager.GetString("Name", Culture);
        public static string Newest => ResourceManager.GetString("Newest", Culture);
        public static string NoQuoteMarksAllowed => ResourceManager.GetString("NoQuoteMarksAllowed", Culture);
        public static string NoValidMinionBotFolder => ResourceManager.GetString("NoValidMinionBotFolder", Culture);
        public static string OwnedFilter => ResourceManager.GetString("OwnedFilter", Culture);
        public static string ProfileDetails => ResourceManager.GetString("ProfileDetails", Culture);
        public static string SelectExePath => ResourceManager.GetString("SelectExePath", Culture);
        public static string SelectExePathESO => ResourceManager.GetString("SelectExePathESO", Culture);
        public static string SelectExePathFFXIV64 => ResourceManager.GetString("SelectExePathFFXIV64", Culture);
        public static string SelectExePathFFXIVCN => ResourceManager.GetString("SelectExePathFFXIVCN", Culture);
        public static string SelectExePathGW264 => ResourceManager.GetString("SelectExePathGW264", Culture);
        public static string SelectFolderWhereGameIsInstalled => ResourceManager.GetString("SelectFolderWhereGameIsInstalled", Culture);
        public static string SelectGameExe => ResourceManager.GetString("SelectGameExe", Culture);
        public static string SelectMinionBotFolder => ResourceManager.GetString("SelectMinionBotFolder", Culture);
        public static string SelectMinionKeycode => ResourceManager.GetString("SelectMinionKeycode", Culture);
        public static string SetGamePath => ResourceManager.GetString("SetGamePath", Culture);
        public static string Settings => ResourceManager.GetString("Settings", Culture);
        public static string Start => ResourceManager.GetString("Start", Culture);
        public static string Stop => ResourceManager.GetString("Stop", Culture);
        public static string StopBotFirst => ResourceManager.GetString("StopBotFirst", Culture);
        public static string StopBotsFirst => ResourceManager.GetString("StopBotsFirst", Culture);
        public static string TrailsFilter => ResourceManager.GetString("TrailsFilter", Culture);
        public static string UninstalledFilter => ResourceManager.GetString("UninstalledFilter", Culture);
        public static string UnownedFilter => ResourceManager.GetString("UnownedFilter", Culture);
        public static string UnrecoverableServerError => ResourceManager.GetString("UnrecoverableServerError", Culture);
        public static string Updater => ResourceManager.GetString("Updater", Culture);
    }
}
