/*
 * Backs the general settings page. The constructor loads region, worker count and language from
 * DortaLorSettings into the combo boxes. A language change is saved and applied at once, and the
 * change-user button wipes the stored credentials and stops the launcher's background tasks.
 */
namespace DORTALOR.Controls
{
    using Microsoft.Extensions.DependencyInjection;
    using DORTALOR.Settings;
    using DORTALOR.ViewModels;
    using MinionAPI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SettingsGeneral : UserControl
    {
        public SettingsGeneral()
        {
            InitializeComponent();

            // The region items are every MinionRegion value, and the stored Region number is cast
            // to the enum to select the matching one.
            this.cbxRegionSelect.ItemsSource = Enum.GetValues(typeof(Constants.MinionRegion)).Cast<Constants.MinionRegion>();
            this.cbxRegionSelect.SelectedItem = (Constants.MinionRegion)DortaLorSettings.Instance.Region;

            //if there is no value for worker count, set default of 10 workers
            if (DortaLorSettings.Instance.UpdateWorkers == 0) { DortaLorSettings.Instance.UpdateWorkers = 10; }
            // The combo's items are the boxed Int32 values 5, 10, 15 and 20, so a stored count
            // equal to one of them is selected. The default of 10 is set only in memory here.
            this.cbxDownloadWorkers.SelectedItem = DortaLorSettings.Instance.UpdateWorkers;
            // This runs after InitializeComponent has wired the handler, so it raises
            // SelectionChanged, which saves and applies the language. With no stored language,
            // index 0 is selected and the first entry's key gets saved.
            this.cbxLanguageSelect.SelectedIndex = GetCurrentLang();
        }

        /// <summary>
        /// Returns the position of the stored language key in Constants.MinionLanguage, which is
        /// also the combo's ItemsSource, so the indexes line up. An empty or unknown key yields 0.
        /// </summary>
        private int GetCurrentLang()
        {
            int i = 0;
            if (DortaLorSettings.Instance.Language != "")
            {
                foreach (KeyValuePair<String, String> l in Constants.MinionLanguage)
                {
                    if (l.Key == DortaLorSettings.Instance.Language)
                    {
                        return i;
                    }
                    i++;
                }
            }
            else
            {
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Credentials are cleared and saved first, then the addon manager's copies are cleared.
        /// Only after that are the view models told to update and the keep-alive and UDP listener
        /// tasks stopped.
        /// </summary>
        private void ChangeUser_Click(object sender, RoutedEventArgs e)
        {
            DortaLorSettings.Instance.Signature = "";
            DortaLorSettings.Instance.UId = "";
            DortaLorSettings.Instance.Secret = "";
            DortaLorSettings.Instance.Username = "";
            DortaLorSettings.Instance.SaveSettings();
            MinionAddonManager.Instance.Secret = "";
            MinionAddonManager.Instance.Uid = "";

            App.ServiceProvider.GetRequiredService<MainViewModel>().UpdateTitleLinks();
            App.ServiceProvider.GetRequiredService<LoginViewModel>().UpdateVisibilityBools();
            App.ServiceProvider.GetRequiredService<LauncherViewModel>().StopLauncherKeepAliveTask();
            App.ServiceProvider.GetRequiredService<LauncherViewModel>().StopUDPListenerTask();
        }

        private void cbxLanguageSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is the entry's Key because of SelectedValuePath. The guard skips
            // events that leave no selection.
            if(this.cbxLanguageSelect.SelectedIndex > -1 && this.cbxLanguageSelect.SelectedItem != null && this.cbxLanguageSelect.SelectedValue != null)
            {
                DortaLorSettings.Instance.Language = this.cbxLanguageSelect.SelectedValue.ToString();
                DortaLorSettings.Instance.SaveSettings();
                App.SetLanguage(this.cbxLanguageSelect.SelectedValue.ToString());
            }
        }

        private void cbxRegionSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // GetHost reads Region on every request, so the chosen region takes effect at once.
            if (this.cbxRegionSelect.SelectedItem is Constants.MinionRegion region)
            {
                DortaLorSettings.Instance.Region = (int)region;
                DortaLorSettings.Instance.SaveSettings();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
