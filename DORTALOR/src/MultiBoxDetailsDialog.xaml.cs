/*
 * Links a multi-box unit to one launcher account. The constructor takes a snapshot of the launcher
 * accounts under the view model's lock and preselects the one whose UID matches the unit's
 * AccountUID. The combo binds to that snapshot and to CurrentAccount. The name box binds straight
 * to MBDetails.Name. Save writes the chosen account's UID back, and Delete removes the unit by the
 * name it had when the dialog opened.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DORTALOR;

public partial class MultiBoxDetailsDialog : INotifyPropertyChanged
{
    private MultiBoxDetails _mbdetails;

    private List<LauncherAccount> _launcherAccounts;

    private LauncherAccount _currentAccount;

    /// <summary>
    /// Kept so that Delete still finds the unit after the name box has changed MBDetails.Name.
    /// </summary>
    private string _originalName;

    public bool isEditing { get; set; }

    public event PropertyChangedEventHandler PropertyChanged = delegate
    {
    };

    public MultiBoxDetailsDialog(MultiBoxDetails details)
    {
        InitializeComponent();
        base.DataContext = this;
        _mbdetails = details;
        _originalName = details.Name;
        GetLauncherAccounts();

        // An empty AccountUID, or one with no matching account, leaves CurrentAccount null, so
        // nothing is preselected.
        if (details.AccountUID != "" && _launcherAccounts.Any((LauncherAccount s) => s.UID == details.AccountUID))
        {
            CurrentAccount = _launcherAccounts.FirstOrDefault((LauncherAccount s) => s.UID == details.AccountUID);
        }

        isEditing = true;
    }

    public MultiBoxDetails MBDetails
    {
        get
        {
            return _mbdetails;
        }
        set
        {
            _mbdetails = value;
            RaisePropertyChanged("MBDetails");
        }
    }

    public List<LauncherAccount> LauncherAccounts
    {
        get
        {
            return _launcherAccounts;
        }
        set
        {
            _launcherAccounts = value;
            RaisePropertyChanged("LauncherAccounts");
        }
    }

    public LauncherAccount CurrentAccount
    {
        get
        {
            return _currentAccount;
        }
        set
        {
            _currentAccount = value;
            RaisePropertyChanged("CurrentAccount");
        }
    }

    private void GetLauncherAccounts()
    {
        lock (App.ServiceProvider.GetRequiredService<LauncherViewModel>()._accountListLock)
        {
            // Copies the list so the combo is not affected by later changes to the view model's
            // list; the account objects themselves are shared.
            LauncherAccounts = new List<LauncherAccount>(App.ServiceProvider.GetRequiredService<LauncherViewModel>().LauncherAccountList);
        }
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        if (cbAvailableAccounts.SelectedIndex > -1 && cbAvailableAccounts.SelectedItem != null && cbAvailableAccounts.SelectedValue != null)
        {
            // The UID is written only when the name box is not empty; the dialog closes in every
            // case, with or without a change.
            if (lblName.Text != "" && lblName.Text.Length > 0)
            {
                MBDetails.AccountUID = CurrentAccount.UID;
            }
        }
        else
        {
            // With no account selected, the combo gets the InputBorder resource brush and the
            // dialog still closes.
            cbAvailableAccounts.BorderBrush = (base.Resources["InputBorder"] as SolidColorBrush);
        }

        CloseDialog();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        CloseDialog();
    }

    private void btnDelete_Click(object sender, RoutedEventArgs e)
    {
        if (_originalName != "" && _originalName.Length > 0)
        {
            MultiBoxViewModel.Instance.DeleteMultiBoxUnit(_originalName);
        }

        CloseDialog();
    }

    private void CloseDialog()
    {
        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void RaisePropertyChanged([CallerMemberName] string caller = "")
    {
        this.PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
