/*
 * Edits one launcher account held in CurrentLauncherAccount, which is also the source for the
 * bound text boxes, so typed values land directly on the account object. Product selection, the
 * exe picker and the exe text box all write PathToExe. They may also store the first chosen exe as
 * the product's default in the app settings, which later product changes reuse when an account's
 * path is invalid. Save runs the validation chain, then adds new accounts and persists the list
 * under the view model's shared list lock. Delete removes the account under the same lock. The
 * keycode, IP and schedule dialogs receive this control or its account.
 */
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api;
using DORTALOR.Api.Model;
using DORTALOR.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DORTALOR;

public partial class LauncherAccountDetails : UserControl, INotifyPropertyChanged
{
    private LauncherAccount _currentLauncherAccount;

    /// <summary>
    /// The XAML triggers show the language box only for FFXIV and the arguments box only for GW2.
    /// cbAvailableProducts_SelectionChanged raises both names so the triggers re-evaluate.
    /// </summary>
    public bool showGameLanguageBox => _currentLauncherAccount.ProductID == (int)ProductEnum.FFXIV;
    public bool showCommandLineArgsBox => _currentLauncherAccount.ProductID == (int)ProductEnum.GW2;

    /// <summary>
    /// When true, the account is taken to be in LauncherAccountList already, so save only persists
    /// the list instead of adding it a second time. Only the editing constructor sets it.
    /// </summary>
    public bool isEditing { get; set; } = false;

    /// <summary>
    /// Starts with an empty handler so RaisePropertyChanged can invoke the event without a null
    /// check even when nothing is subscribed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate
    { };

    public LauncherAccountDetails()
    {
        InitializeComponent();
        DataContext = this;

        // Reading CurrentLauncherAccount here creates the new account lazily. The "N" format gives
        // 32 hex digits with no hyphens.
        CurrentLauncherAccount.UID = Guid.NewGuid().ToString("N");
    }
    /// <summary>
    /// Opens an existing account for editing; the passed object itself is edited, not a copy.
    /// </summary>
    public LauncherAccountDetails(LauncherAccount acc)
    {
        InitializeComponent();
        DataContext = this;

        // Assigned before the combo boxes are set, because setting SelectedValue can fire the
        // selection handlers. Those handlers write ProductID, PathToExe and GameLanguage on
        // whatever CurrentLauncherAccount is at that moment.
        CurrentLauncherAccount = acc;
        // If an item with this Id exists, cbAvailableProducts_SelectionChanged runs and may
        // replace an invalid PathToExe with the product's default exe path.
        cbAvailableProducts.SelectedValue = acc.ProductID;

        cbGameLanguage.SelectedValue = acc.GameLanguage;
        isEditing = true;
        // Called for its side effect only: an invalid path opens the Settings expander and marks
        // the exe controls red as soon as the dialog appears.
        PathToExeValid();
    }

    public LauncherAccount CurrentLauncherAccount
    {
        // Lazily creates an empty account on first read, so the getter never returns null.
        get { return _currentLauncherAccount ?? (_currentLauncherAccount = new LauncherAccount()); }
        set
        {
            _currentLauncherAccount = value;
            RaisePropertyChanged(nameof(CurrentLauncherAccount));
        }
    }

    /// <summary>
    /// Rebuilds the schedule collection in place with the same items in the same order. The ToList
    /// snapshot is taken first because Clear would otherwise lose the items. Clearing and re-adding
    /// hands every item to the bound schedule list again while the object references stay the same.
    /// </summary>
    public void RefreshScheduleObjects()
    {
        var scheduleObjects = CurrentLauncherAccount.ScheduleObjects.ToList();
        CurrentLauncherAccount.ScheduleObjects.Clear();
        foreach (var scheduleObject in scheduleObjects)
        {
            CurrentLauncherAccount.ScheduleObjects.Add(scheduleObject);
        }
    }

    /// <summary>
    /// Does nothing unless this control is the direct content of a ModernDialog. On failed
    /// validation the dialog stays open with the error message already shown.
    /// </summary>
    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        if (Parent is FirstFloor.ModernUI.Windows.Controls.ModernDialog)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = (FirstFloor.ModernUI.Windows.Controls.ModernDialog)Parent;
            if (CheckForNoDarwinAwardCandidates())
            {
                // The add and the save happen under the view model's _accountListLock, so code
                // taking the same lock never sees the list between the two steps.
                lock (App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>()._accountListLock)
                {
                    // Update LauncherAccount
                    if (!isEditing)
                    {
                        // Edits made through bindings already sit on the account object, so only
                        // new accounts need adding.
                        App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>().LauncherAccountList.Add(CurrentLauncherAccount);
                    }

                    App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>().SaveAccountList();
                }

                // Refreshes the list after the lock is released, then closes the dialog.
                App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>().RefreshLauncherAccountList();
                modernDialog.Close();
            }
        }
    }

    /// <summary>
    /// Check that keycode, password and product are set
    /// </summary>
    private bool BasicInformationValid()
    {
        // An unset product counts as ProductID 0. Any of the three failing marks both the keycode
        // and password boxes red, even when only the product is missing.
        if (CurrentLauncherAccount.Keycode.Length == 0 || CurrentLauncherAccount.KeyPass.Length == 0 || CurrentLauncherAccount.ProductID == 0)
        {
            lblMinionKeycode.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            lblMinionPW.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            return false;
        }
        else
        {
            // Restores the InputBorder brush from this control's resources.
            lblMinionKeycode.BorderBrush = this.Resources["InputBorder"] as SolidColorBrush;
            lblMinionPW.BorderBrush = this.Resources["InputBorder"] as SolidColorBrush;
            return true;
        }
    }

    /// <summary>
    /// Check that the exe path points to an existing file
    /// </summary>
    private bool PathToExeValid()
    {
        // Valid only when the path is non-empty, the folder left after removing the file name
        // exists, and the file itself exists. For example, "C:\Games\x\app.exe" needs the folder
        // "C:\Games\x\" and the file. A failure also opens the Settings expander so the red-marked
        // button is visible.
        if (CurrentLauncherAccount.PathToExe == "" || CurrentLauncherAccount.PathToExe.Length == 0 || !Directory.Exists(CurrentLauncherAccount.PathToExe.Replace(Path.GetFileName(CurrentLauncherAccount.PathToExe), "")) || !File.Exists(CurrentLauncherAccount.PathToExe))
        {
            expSettings.IsExpanded = true;
            btnSelExe.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            txbGameExePath.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            return false;
        }
        btnSelExe.BorderBrush = this.Resources["InputBorder"] as SolidColorBrush;
        txbGameExePath.BorderBrush = this.Resources["InputBorder"] as SolidColorBrush;
        return true;
    }

    private bool AccountDetailsValid()
    {
        // Rejects double quotes, backslashes and percent signs in all five fields. Apostrophes are
        // rejected only in CommandLineArgs, Group and Keycode. For example, CharName "it's"
        // passes, while Group "it's" or CharName "50%" fails.
        if (CurrentLauncherAccount.CharName.Contains("\"") ||
            CurrentLauncherAccount.CharName.Contains("\\") ||
            CurrentLauncherAccount.CharName.Contains("%") ||
            CurrentLauncherAccount.CommandLineArgs.Contains("\"") ||
            CurrentLauncherAccount.CommandLineArgs.Contains("'") ||
            CurrentLauncherAccount.CommandLineArgs.Contains("\\") ||
            CurrentLauncherAccount.CommandLineArgs.Contains("%") ||
            CurrentLauncherAccount.GameAccountName.Contains("\"") ||
            CurrentLauncherAccount.GameAccountName.Contains("\\") ||
            CurrentLauncherAccount.GameAccountName.Contains("%") ||
            CurrentLauncherAccount.Group.Contains("\"") ||
            CurrentLauncherAccount.Group.Contains("'") ||
            CurrentLauncherAccount.Group.Contains("\\") ||
            CurrentLauncherAccount.Group.Contains("%") ||
            CurrentLauncherAccount.Keycode.Contains("\"") ||
            CurrentLauncherAccount.Keycode.Contains("'") ||
            CurrentLauncherAccount.Keycode.Contains("\\") ||
            CurrentLauncherAccount.Keycode.Contains("%"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs the checks in a fixed order and stops at the first failure with one message, so later
    /// checks and their red highlighting are skipped. Only after all pass are spaces stripped from
    /// the keycode, so "AB CD 12" becomes "ABCD12" on the bound account before saving.
    /// </summary>
    private bool CheckForNoDarwinAwardCandidates()
    {
        if (BasicInformationValid() == false)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(DORTALOR.Core.Resources.Languages.Resources.FillAllBasicInfo, "Error", MessageBoxButton.OK);
		    return false;
        }
        if (PathToExeValid() == false)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(DORTALOR.Core.Resources.Languages.Resources.SelectExePath, "Error", MessageBoxButton.OK);
		    return false;
        }
        if (AccountDetailsValid() == false)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(DORTALOR.Core.Resources.Languages.Resources.NoQuoteMarksAllowed, "Error", MessageBoxButton.OK);
		    return false;
        }
        CurrentLauncherAccount.Keycode = CurrentLauncherAccount.Keycode.Replace(" ", "");

        return true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        // Closes only when hosted directly in a ModernDialog; nothing is saved here.
        if (Parent is FirstFloor.ModernUI.Windows.Controls.ModernDialog)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = (FirstFloor.ModernUI.Windows.Controls.ModernDialog)Parent;
            modernDialog.Close();
        }
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (Parent is FirstFloor.ModernUI.Windows.Controls.ModernDialog)
        {
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = (FirstFloor.ModernUI.Windows.Controls.ModernDialog)Parent;

            // The removal is attempted only if WLock returns true, and then WUnlock follows.
            // SaveAccountList runs inside the list lock either way.
            lock (App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>()._accountListLock)
            {
                // Remove from LauncherAccount
                if (CurrentLauncherAccount.WLock())
                {
                    App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>().LauncherAccountList.Remove(CurrentLauncherAccount);
                    CurrentLauncherAccount.WUnlock();
                }
                App.ServiceProvider.GetRequiredService<ViewModels.LauncherViewModel>().SaveAccountList();
            }

            modernDialog.Close();
        }
    }

    private void btnChangeExePath_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // A Windows Forms file picker, limited to a single existing .exe file by the filter
            // and checks.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = DORTALOR.Core.Resources.Languages.Resources.SelectGameExe;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.ReadOnlyChecked = false;
            openFileDialog.ValidateNames = true;
            openFileDialog.Multiselect = false;
            openFileDialog.DefaultExt = "*.exe";
            openFileDialog.Filter = DORTALOR.Core.Resources.Languages.Resources.GameExecutable + "|*.exe";

            MinionProduct selectedProduct = cbAvailableProducts.SelectedItem as MinionProduct;
            // Both conditions must hold. The error branch runs only when the picker is confirmed
            // with OK and CorrectExeSelected rejects the chosen file; a cancelled picker does nothing.
            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult == System.Windows.Forms.DialogResult.OK && CorrectExeSelected(selectedProduct, openFileDialog.FileName))
            {
                CurrentLauncherAccount.PathToExe = openFileDialog.FileName;

                // Update addon settings, so different accounts can use the same addon with a different exe/account (by using the same addon instance)
                if (cbAvailableProducts.SelectedItem != null &&
                    selectedProduct.Settings.ExePath.Length == 0)
                {
                    // The first exe chosen for a product becomes its default, which
                    // cbAvailableProducts_SelectionChanged later copies into accounts whose path
                    // is invalid. The settings are then rebuilt from all store products and
                    // written.
                    selectedProduct.Settings.ExePath = openFileDialog.FileName;
                    DortaLorSettings.Instance.ProductSettings = MinionAPI.MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<ViewModels.StoreViewModel>().MinionProducts);
                    DortaLorSettings.Instance.SaveSettings();
                }
            }
            else if (dialogResult == System.Windows.Forms.DialogResult.OK)
            {
                // Tells the user which exe each product expects; products other than these three
                // get no message.
                switch (selectedProduct.Id)
                {
                    case (int)ProductEnum.GW2:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(openFileDialog.FileName + " " + DORTALOR.Core.Resources.Languages.Resources.IsWrong + System.Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathGW264, "Error", MessageBoxButton.OK);
                        break;
                    case (int)ProductEnum.FFXIV:
                        // The same test CorrectExeSelected uses to refuse the FFXIV exe inside a
                        // Chinese install, so the message points to that launcher instead.
                        if (openFileDialog.FileName.Contains("ffxiv_dx11") && IsFFChina(selectedProduct, openFileDialog.FileName))
                        {
                            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(openFileDialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + System.Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathFFXIVCN, "Error", MessageBoxButton.OK);
                        }
                        else
                        {
                            FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(openFileDialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + System.Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathFFXIV64, "Error", MessageBoxButton.OK);
                        }
                        break;
                    case (int)ProductEnum.ESO:
                        FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(openFileDialog.FileName + DORTALOR.Core.Resources.Languages.Resources.IsWrong + System.Environment.NewLine + " " + DORTALOR.Core.Resources.Languages.Resources.SelectExePathESO, "Error", MessageBoxButton.OK);
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed, so the click handler does not bring down the
            // UI.
            NLog.LogManager.GetLogger("LauncherAccDetails").Fatal("Error: " + ex.ToString());
        }
        // Runs even after errors, so bound fields re-read the account, including a new PathToExe.
        RaisePropertyChanged(nameof(CurrentLauncherAccount));
    }

    /// <summary>
    /// The tests are ordinal substring checks on the full path, so case matters:
    /// "D:\Games\Gw2-64.exe" passes for GW2 while "gw2-64.exe" does not. Any other product id
    /// returns false.
    /// </summary>
    bool CorrectExeSelected(MinionProduct p, string filename)
    {
        switch (p.Id)
        {
            case (int)ProductEnum.GW2:
                return filename.Contains("Gw2-64") ? true : false;
            case (int)ProductEnum.FFXIV:
                // FFXIV accepts ffxiv_dx11 only outside a Chinese layout, or a Launcher.exe whose
                // path contains "sdologin". Anything else falls through the break to false.
                if (filename.Contains("ffxiv_dx11") && IsFFChina(p, filename))
                { return false; } // ffxiv chinese launcher
                else if (filename.Contains("Launcher.exe") && filename.Contains("sdologin"))
                { return true; } // ffxiv chinese launcher
                else if (filename.Contains("ffxiv_dx11") && !IsFFChina(p, filename))
                { return true; } // ffxiv
                break;
            case (int)ProductEnum.ESO:
                return filename.Contains("eso64") ? true : false;
        }
        return false;
    }

    /// <summary>
    /// Treats an install as Chinese when a folder named sdo sits beside the exe's folder. For
    /// "C:\Games\game\ffxiv_dx11.exe" the check is for "C:\Games\sdo".
    /// </summary>
    bool IsFFChina(MinionProduct p, string filename)
    {
        if (Directory.Exists(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(filename), "../sdo"))))
        {
            return true;
        }
        return false;
    }

    private void cbAvailableProducts_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (cbAvailableProducts.SelectedItem != null && cbAvailableProducts.SelectedItem is MinionProduct)
        {
            MinionProduct minionProduct = cbAvailableProducts.SelectedItem as MinionProduct;
            CurrentLauncherAccount.ProductID = minionProduct.Id;
            // The same validity test as PathToExeValid, repeated here without its highlighting
            // side effects.
            if (CurrentLauncherAccount.PathToExe == "" || CurrentLauncherAccount.PathToExe.Length == 0 || !Directory.Exists(CurrentLauncherAccount.PathToExe.Replace(Path.GetFileName(CurrentLauncherAccount.PathToExe), "")) || !File.Exists(CurrentLauncherAccount.PathToExe))
            {
                // Update exe-path if exe-path is wrong and a valid one is set in the addon-settings.
                if (minionProduct.Settings.ExePath.Length > 0)
                {
                    // Falls back to the product's default exe, or clears the path when there is
                    // none, so the account never keeps a path that failed the check.
                    CurrentLauncherAccount.PathToExe = minionProduct.Settings.ExePath;
                }
                else
                {
                    CurrentLauncherAccount.PathToExe = "";
                }
            }
            cbAvailableProducts.BorderBrush = this.Resources["InputBorder"] as SolidColorBrush;
        }
        // Raised even when the selection is not a MinionProduct, so the visibility triggers and
        // bound fields refresh on every change.
        RaisePropertyChanged(nameof(CurrentLauncherAccount));
        RaisePropertyChanged(nameof(showGameLanguageBox));
        RaisePropertyChanged(nameof(showCommandLineArgsBox));
    }

    private void cbGameLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Guards against the initial or cleared state, where SelectedValue is null and the int
        // cast would throw.
        if (cbGameLanguage.SelectedIndex > -1 && cbGameLanguage.SelectedItem != null && CurrentLauncherAccount != null && cbGameLanguage.SelectedValue != null)
        {
            CurrentLauncherAccount.GameLanguage = (int)cbGameLanguage.SelectedValue;
        }
    }

    private void btnSelectKeycode_Click(object sender, RoutedEventArgs e)
    {
        // The keycode dialog needs a product. Without one, only the product box turns red and
        // nothing opens.
        if (cbAvailableProducts.SelectedItem != null && cbAvailableProducts.SelectedIndex != -1)
        {
            // The dialog's view model receives this control, and the empty Buttons array removes
            // the ModernDialog's default buttons.
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = new FirstFloor.ModernUI.Windows.Controls.ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.SelectMinionKeycode,
                Content = new SelectKeycodeDialog(new DORTALOR.ViewModels.SelectKeycodeDialogViewModel(this)),
                MaxHeight = 1000,
                MaxWidth = 1500,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                Buttons = new Button[] { }
            };
            modernDialog.ShowDialog();
        }
        else
        {
            cbAvailableProducts.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            return;
        }
    }

    /// <summary>
    /// The IP dialog works on CurrentLauncherAccount directly; lstAllowedIPs is not passed to it.
    /// </summary>
    private void btnAddIP_Click(object sender, RoutedEventArgs e)
    {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = new FirstFloor.ModernUI.Windows.Controls.ModernDialog
        {
            Title = DORTALOR.Core.Resources.Languages.Resources.AddAllowedIP,
            Content = new LauncherAccountIPDialog(CurrentLauncherAccount),
            Buttons = new Button[] { }
        };
        modernDialog.ShowDialog();
    }

    private void btnEditIP_Click(object sender, RoutedEventArgs e)
    {
        // Editing needs a selected SerializableIP; otherwise the click does nothing.
        if (lstAllowedIPs.SelectedItem != null && lstAllowedIPs.SelectedItem is SerializableIP)
        {
            SerializableIP selectedIP = lstAllowedIPs.SelectedItem as SerializableIP;
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = new FirstFloor.ModernUI.Windows.Controls.ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.EditAllowedIP,
                Content = new LauncherAccountIPDialog(CurrentLauncherAccount, selectedIP),
                Buttons = new Button[] { }
            };
            modernDialog.ShowDialog();
        }
    }

    /// <summary>
    /// Schedule dialogs receive this control rather than only the account.
    /// </summary>
    private void btnAddSchedule_Click(object sender, RoutedEventArgs e)
    {
        FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = new FirstFloor.ModernUI.Windows.Controls.ModernDialog
        {
            Title = DORTALOR.Core.Resources.Languages.Resources.AddSchedule,
            Content = new LauncherAccountScheduleDialog(this),
            Buttons = new Button[] { }
        };
        modernDialog.ShowDialog();
    }

    private void btnEditSchedule_Click(object sender, RoutedEventArgs e)
    {
        // Editing works only on a ScheduleObject selected in the bound schedule list.
        if (lstSchedules.SelectedItem != null && lstSchedules.SelectedItem is ScheduleObject)
        {
            ScheduleObject scheduleObject = lstSchedules.SelectedItem as ScheduleObject;
            FirstFloor.ModernUI.Windows.Controls.ModernDialog modernDialog = new FirstFloor.ModernUI.Windows.Controls.ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.EditSchedule,
                Content = new LauncherAccountScheduleDialog(this, scheduleObject),
                Buttons = new Button[] { }
            };
            modernDialog.ShowDialog();
        }
    }

    /// <summary>
    /// Attached to the surrounding panel's MouseLeftButtonDown because the text box starts
    /// disabled. A ClickCount of 2 or more enables the box for manual typing and focuses it.
    /// </summary>
    private void txbGameExePath_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount >= 2)
        {
            txbGameExePath.IsEnabled = true;
            txbGameExePath.Focus();
        }
    }

    private void txbGameExePath_LostFocus(object sender, RoutedEventArgs e)
    {
        try
        {
            // Just to be safe, only allow files that are exes
            if (txbGameExePath.Text != "" && txbGameExePath.Text.Length > 0)
            {
                // The file must exist and end with ".exe" exactly, so "GAME.EXE" is refused. On
                // refusal only a message is shown.
                if (File.Exists(txbGameExePath.Text) == false || !(txbGameExePath.Text.EndsWith(".exe")))
                    FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(txbGameExePath.Text + " is WRONG!  \n " + DORTALOR.Core.Resources.Languages.Resources.SelectExePath, "Wrong Exe Path", MessageBoxButton.OK);
                else
                {
                    CurrentLauncherAccount.PathToExe = txbGameExePath.Text;
                    // Update addon settings, so different accounts can use the same addon with a different exe/account (by using the same addon instance)
                    if (cbAvailableProducts.SelectedItem != null)
                    {
                        MinionProduct selectedProduct = cbAvailableProducts.SelectedItem as MinionProduct;
                        // The same default-exe rule as the picker: only a product with no stored
                        // exe path takes this one.
                        if (selectedProduct.Settings.ExePath.Length == 0)
                        {
                            selectedProduct.Settings.ExePath = txbGameExePath.Text;
                            DortaLorSettings.Instance.ProductSettings = MinionAPI.MinionAddonManager.Instance.getSettings(App.ServiceProvider.GetRequiredService<ViewModels.StoreViewModel>().MinionProducts);
                            DortaLorSettings.Instance.SaveSettings();
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            NLog.LogManager.GetLogger("LauncherAccDetails").Fatal("Error: " + ex.ToString());
        }
        RaisePropertyChanged(nameof(CurrentLauncherAccount));
    }

    /// <summary>
    /// The caller name is the default, but every call here passes an explicit name so the right
    /// property is reported.
    /// </summary>
    private void RaisePropertyChanged([CallerMemberName] string caller = "")
    {
        PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
