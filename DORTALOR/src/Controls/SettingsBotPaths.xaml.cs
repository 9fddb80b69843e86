/*
 * Lets the user set or clear the install folder of each product in the bound MinionProducts list.
 * Both handlers follow the same path: change the product's Settings.Path, rebuild ProductSettings
 * from StoreViewModel's products, save the settings, reload the product's local add-ons, refresh
 * the launcher account list and redraw the list. Errors are logged at Fatal level and not shown to
 * the user.
 */
using System;
using System.IO;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api;
using DORTALOR.Settings;
using DORTALOR.ViewModels;

namespace DORTALOR.Controls
{
    public partial class SettingsBotPaths : System.Windows.Controls.UserControl
    {
        public SettingsBotPaths() {
            InitializeComponent();
        }

        private void Select_Path_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button tmpButton = (Button)e.OriginalSource;
                if (tmpButton.DataContext is DORTALOR.Api.Model.MinionProduct )
                {
                    DORTALOR.Api.Model.MinionProduct tmpProduct = (DORTALOR.Api.Model.MinionProduct)tmpButton.DataContext;
                    // The default folder is resolved against the process's current directory and
                    // becomes the dialog's starting folder only if it exists.
                    Constants.DefaultBotFolders.TryGetValue(tmpProduct.Id, out string defaultBotFolder);
                    defaultBotFolder = Path.Combine(Directory.GetCurrentDirectory(), defaultBotFolder);
                    try
                    {
                        System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                        dialog.Description = DORTALOR.Core.Resources.Languages.Resources.SelectMinionBotFolder + " " + tmpProduct.Name;
                        dialog.ShowNewFolderButton = false;
                        if( Directory.Exists(defaultBotFolder))
                            dialog.InitialDirectory = Path.GetFullPath(defaultBotFolder);
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // A folder is accepted only if it contains a LuaMods subfolder;
                            // otherwise an error dialog shows the rejected path and nothing is
                            // saved.
                            if (Directory.Exists(Path.Combine(dialog.SelectedPath, "LuaMods")))
                            {
                                tmpProduct.Settings.Path = dialog.SelectedPath;
                                // ProductSettings is regenerated from every product held by
                                // StoreViewModel, not just this one, and written out before the
                                // add-ons are reloaded from the new path.
                                DortaLorSettings.Instance.ProductSettings = MinionAPI.MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts);
                                DortaLorSettings.Instance.SaveSettings();
                                tmpProduct.PopulateLocalAddons();

                                App.ServiceProvider.GetRequiredService< LauncherViewModel>().RefreshLauncherAccountList();
                                lstProdPaths.Items.Refresh();
                            }
                            else
                                ModernDialog.ShowMessage(dialog.SelectedPath + "\n " + DORTALOR.Core.Resources.Languages.Resources.NoValidMinionBotFolder, "Error", System.Windows.MessageBoxButton.OK);
                        }
                    }
                    catch(Exception ex) {
                        NLog.LogManager.GetLogger("Settings").Fatal("Error: "+ex.ToString());
                    }

                   
                }
            }
        }

        private void Delete_Path_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e.OriginalSource is Button)
            {
                Button tmpButton = (Button)e.OriginalSource;
                if (tmpButton.DataContext is DORTALOR.Api.Model.MinionProduct)
                {
                    DORTALOR.Api.Model.MinionProduct tmpProduct = (DORTALOR.Api.Model.MinionProduct)tmpButton.DataContext;

                    try
                    {
                        // Clearing stores an empty string and asks for no confirmation; the steps
                        // after it mirror the select handler.
                        tmpProduct.Settings.Path = "";
                        DortaLorSettings.Instance.ProductSettings = MinionAPI.MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts);
                        DortaLorSettings.Instance.SaveSettings();
                        tmpProduct.PopulateLocalAddons();

                        App.ServiceProvider.GetRequiredService<LauncherViewModel>().RefreshLauncherAccountList();
                        lstProdPaths.Items.Refresh();
                    }
                    catch (Exception ex)
                    {
                        NLog.LogManager.GetLogger("Settings").Fatal("Error: " + ex.ToString());
                    }
                }
            }
        }
    }

}
