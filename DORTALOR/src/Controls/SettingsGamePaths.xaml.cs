/*
 * Lets the user pick or clear the executable path for each product row in a list, checks a picked
 * file by product id, and saves the result. Both row buttons find their product through the
 * clicked button's DataContext and change Settings.ExePath. They then run the same sequence:
 * rebuild ProductSettings from the store view model's products, save the settings, refresh the
 * launcher account list and redraw the list. A rejected file is never stored, and a per-id error
 * message is shown instead. Any exception in either handler is only logged.
 */
namespace DORTALOR.Controls
{
    using FirstFloor.ModernUI.Windows.Controls;
    using Microsoft.Extensions.DependencyInjection;
    using DORTALOR.Api.Model;
    using DORTALOR.Settings;
    using DORTALOR.ViewModels;
    using MinionAPI;
    using NLog;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;

    public partial class SettingsGamePaths : UserControl
    {

        public SettingsGamePaths()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Handles the row's "..." button. OriginalSource is cast to Button and its DataContext to
        /// MinionProduct, and if either cast fails the click is ignored.
        /// </summary>
        private void Select_ExePath_Button_Click(object sender, RoutedEventArgs e)
        {
            var source = e.OriginalSource as Button;
            if (source != null)
            {
                var dc = source.DataContext as MinionProduct;
                if (dc != null)
                {
                    try
                    {
                        // The dialog accepts a single existing .exe file, and cancelling it
                        // changes nothing.
                        var dialog = new System.Windows.Forms.OpenFileDialog();
                        dialog.Title = DORTALOR.Core.Resources.Languages.Resources.SelectFolderWhereGameIsInstalled;
                        dialog.CheckFileExists = true;
                        dialog.CheckPathExists = true;
                        dialog.ReadOnlyChecked = false;
                        dialog.ValidateNames = true;
                        dialog.Multiselect = false;
                        dialog.DefaultExt = "*.exe";
                        dialog.Filter = DORTALOR.Core.Resources.Languages.Resources.GameExecutable + "|*.exe";
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // A file is stored only when it passes the per-id name check;
                            // otherwise one of the error messages below states what was expected.
                            if (CorrectExeSelected(dc, dialog.FileName))
                            { 
                                dc.Settings.ExePath = dialog.FileName;
                                // ProductSettings is reassigned from what getSettings returns for
                                // the store's whole product list. This happens before SaveSettings
                                // so that the save works from the updated products.
                                DortaLorSettings.Instance.ProductSettings = MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts);
                                DortaLorSettings.Instance.SaveSettings();
                                App.ServiceProvider.GetRequiredService<LauncherViewModel>().RefreshLauncherAccountList();
                                // Items.Refresh regenerates the row views so the template's path
                                // text shows the changed value.
                                this.lstExePaths.Items.Refresh();
                            }
                            else
                            {
                                // Ids other than 7, 8 or 9 get no message at all, and
                                // CorrectExeSelected always returns false for them.
                                switch (dc.Id)
                                {
                                    case (int)ProductEnum.GW2:
                                        ModernDialog.ShowMessage(dialog.FileName + " " + DORTALOR.Core.Resources.Languages.Resources.IsWrong + Environment.NewLine +
                                                                       " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathGW264, "Error", MessageBoxButton.OK);
                                        break;
                                    case (int)ProductEnum.FFXIV:
                                        // For id 8 the message depends on whether a dx11
                                        // executable sits where IsFFChina finds the sibling sdo
                                        // folder.
                                        if (dialog.FileName.Contains("ffxiv_dx11") && IsFFChina(dc, dialog.FileName))
                                        {
                                            ModernDialog.ShowMessage(dialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathFFXIVCN, "Error", MessageBoxButton.OK);
                                        }
                                        else
                                        {
                                            ModernDialog.ShowMessage(dialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathFFXIV64, "Error", MessageBoxButton.OK);
                                        }
                                        break;
                                    case (int)ProductEnum.ESO:
                                        ModernDialog.ShowMessage(dialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathESO, "Error", MessageBoxButton.OK);
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception ex) { LogManager.GetLogger("Settings").Fatal("Error: " + ex.ToString()); }
                }
            }
        }

        /// <summary>
        /// Decides by case-sensitive substring tests on the full path, so folder names count too.
        /// For id 7, any path containing Gw2-64 passes, and for id 9, any path containing eso64
        /// passes.
        /// </summary>
        private bool CorrectExeSelected(MinionProduct p, String filename)
        {
            switch (p.Id)
            {
                case (int)ProductEnum.GW2:
                    if (filename.Contains("Gw2-64"))
                    {
                        return true;
                    }
                    break;
                case (int)ProductEnum.FFXIV:
                    // Id 8 trace: C:\G\game\ffxiv_dx11.exe with no C:\G\sdo folder returns true.
                    // The same file with C:\G\sdo present returns false at once. A path without
                    // ffxiv_dx11 falls through to the launcher check below.
                    if(!filename.Contains("ffxiv_dx11") || !IsFFChina(p, filename))
                    {
                        if (filename.Contains("ffxiv_dx11"))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    // Reached only for paths without ffxiv_dx11, since every dx11 path has already
                    // returned. Both substrings must appear, for example Launcher.exe under a
                    // folder named sdologin.
                    if (filename.Contains("Launcher.exe") && filename.Contains("sdologin"))
                    {
                        return true;
                    }
                    break;
                case (int)ProductEnum.ESO:
                    if (filename.Contains("eso64"))
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Resolves ../sdo against the executable's folder, so for C:\G\game\x.exe it checks
        /// whether C:\G\sdo exists.
        /// </summary>
        private bool IsFFChina(MinionProduct p, String filename)
        {
            if (Directory.Exists(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(filename), @"../sdo"))))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the row's path by storing an empty string, then saves and redraws with the same
        /// sequence as a successful selection, without asking for confirmation.
        /// </summary>
        private void Delete_ExePath_Button_Click(object sender, RoutedEventArgs e)
        {
            var source = e.OriginalSource as Button;
            if (source != null)
            {
                var dc = source.DataContext as MinionProduct;
                if (dc != null)
                {
                    try
                    {
                        dc.Settings.ExePath = "";
                        DortaLorSettings.Instance.ProductSettings = MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts);
                        DortaLorSettings.Instance.SaveSettings();
                        App.ServiceProvider.GetRequiredService<LauncherViewModel>().RefreshLauncherAccountList();
                        this.lstExePaths.Items.Refresh();
                    }
                    catch(Exception ex) { LogManager.GetLogger("Settings").Fatal("Error: " + ex.ToString()); }
                }
            }
        }

    }
}
