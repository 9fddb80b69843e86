/*
 * Works out which first-run step the login view shows, reading language, region and credentials
 * straight from the shared settings singleton rather than from fields of its own. The order is
 * language first, then region, then sign-in. SetLanguage and SetRegion each store a choice, save
 * the settings and raise change notifications. Because the flags have no backing fields,
 * UpdateVisibilityBools must run after any settings change, or bound views keep showing the
 * previous step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FirstFloor.ModernUI.Presentation;
using DORTALOR.Settings;
using DORTALOR.Views;
using System.Windows;
using static DORTALOR.Constants;

namespace DORTALOR.ViewModels
{
    public class LoginViewModel : ObservableObject
    {
        public bool ShowLanguageSelect => string.IsNullOrEmpty(DortaLorSettings.Instance.Language);
        /// <summary>
        /// With a language set, a Region of -1 shows the region picker and any other value shows
        /// the login step, so the two never show together.
        /// </summary>
        public bool ShowRegionSelect => string.IsNullOrEmpty(DortaLorSettings.Instance.Language) == false && DortaLorSettings.Instance.Region == -1;
        public bool ShowLogin => DortaLorSettings.Instance.Region != -1 && string.IsNullOrEmpty(DortaLorSettings.Instance.Language) == false;
        /// <summary>
        /// This flag ignores language and region, so it can be true together with any of the other
        /// three.
        /// </summary>
        public bool ShowLoginDialog => string.IsNullOrEmpty(DortaLorSettings.Instance.Secret) || string.IsNullOrEmpty(DortaLorSettings.Instance.UId);

        public LoginViewModel() { }

        public void UpdateVisibilityBools()
        {
            OnPropertyChanged(nameof(ShowLanguageSelect));
            OnPropertyChanged(nameof(ShowRegionSelect));
            OnPropertyChanged(nameof(ShowLogin));
            OnPropertyChanged(nameof(ShowLoginDialog));
        }

        public void SetLanguage(string langCode)
        {
            DortaLorSettings.Instance.Language = langCode;
            DortaLorSettings.Instance.SaveSettings();
            App.SetLanguage(langCode);
            UpdateVisibilityBools();
        }

        public void SetRegion(MinionRegion region)
        {
            DortaLorSettings.Instance.Region = (int)region;
            DortaLorSettings.Instance.SaveSettings();
            UpdateVisibilityBools();
        }
    }
}
