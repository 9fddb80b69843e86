/*
 * Edits one allowed IP address of a launcher account inside a ModernDialog. The one-argument
 * constructor starts an add with a fresh empty entry and hides Delete. The two-argument
 * constructor edits an existing entry in place, because the text box binds straight to
 * CurrentIP.IPAddress. Save and Delete change the account's AllowedIPAddresses under the view
 * model's account-list lock, then save the list and close the hosting dialog.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DORTALOR;

public partial class LauncherAccountIPDialog : INotifyPropertyChanged
{
    private SerializableIP _currentSerializableIP;

    private LauncherAccount _currentLauncherAccount;

    /// <summary>
    /// Tells Save whether CurrentIP must be appended to the account, or is already in its list and
    /// only needs saving.
    /// </summary>
    public bool isEditing { get; set; }

    public event PropertyChangedEventHandler PropertyChanged = delegate
    {
    };

    public LauncherAccountIPDialog(LauncherAccount acc)
    {
        InitializeComponent();
        DataContext = this;
        _currentLauncherAccount = acc;

        btnDelete.Visibility = Visibility.Hidden;
    }

    public LauncherAccountIPDialog(LauncherAccount acc, SerializableIP ip)
    {
        InitializeComponent();
        DataContext = this;
        _currentLauncherAccount = acc;
        CurrentIP = ip;
        isEditing = true;
        // Runs the check once so that an invalid stored address is outlined in red as soon as the
        // dialog opens.
        IPValid();
    }

    public SerializableIP CurrentIP
    {
        get
        {
            // Creates the entry lazily, so in add mode the binding always has a non-null object to
            // write into.
            return _currentSerializableIP ?? (_currentSerializableIP = new SerializableIP());
        }
        set
        {
            _currentSerializableIP = value;
            RaisePropertyChanged("CurrentIP");
        }
    }

    private bool IPValid()
    {
        if (CurrentIP.IPAddress == "" || CurrentIP.IPAddress.Length == 0 || !System.Text.RegularExpressions.Regex.Match(CurrentIP.IPAddress, "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9\u200C\u200B]{2}|2[0-4][0-9]|25[0-5])$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline).Success)
        {
            txbAllowedIPs.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
            return false;
        }

        return true;
    }

    private void btnSaveIP_Click(object sender, RoutedEventArgs e)
    {
        if (!IPValid())
        {
            return;
        }

        lock (App.ServiceProvider.GetRequiredService<LauncherViewModel>()._accountListLock)
        {
            // In edit mode the bound entry is already in the list and was changed in place, so
            // adding it again would duplicate it.
            if (!isEditing)
            {
                _currentLauncherAccount.AllowedIPAddresses.Add(CurrentIP);
            }

            App.ServiceProvider.GetRequiredService<LauncherViewModel>().SaveAccountList();
        }

        // Runs after the lock is released.
        App.ServiceProvider.GetRequiredService<LauncherViewModel>().RefreshLauncherAccountList();

        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void btnCancelIP_Click(object sender, RoutedEventArgs e)
    {
        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void btnDeleteIP_Click(object sender, RoutedEventArgs e)
    {
        lock (App.ServiceProvider.GetRequiredService<LauncherViewModel>()._accountListLock)
        {
            // The entry is removed only if the account's own write lock can be taken, but the list
            // is saved either way.
            if (_currentLauncherAccount.WLock())
            {
                _currentLauncherAccount.AllowedIPAddresses.Remove(CurrentIP);
                _currentLauncherAccount.WUnlock();
            }

            App.ServiceProvider.GetRequiredService<LauncherViewModel>().SaveAccountList();
        }

        if (base.Parent is ModernDialog)
        {
            ((ModernDialog)base.Parent).Close();
        }
    }

    private void RaisePropertyChanged([CallerMemberName] string caller = "")
    {
        // The event starts with an empty delegate, so it is never null and needs no check.
        this.PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
