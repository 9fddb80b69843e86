/*
 * Loads the page, records the newest instance in a static field and starts the account list with
 * nothing selected. Add and edit open LauncherAccountDetails in a ModernDialog.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Helpers;
using DORTALOR.ViewModels;

namespace DORTALOR.Views
{
    public partial class LauncherView : Page
    {
        public static LauncherView View; 
        
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, v) => { };
        public LauncherView()
        {
            InitializeComponent();
            View = this;
            lstAccountList.SelectedIndex = -1;
        }

        private void btnAddAccount_Click(object sender, RoutedEventArgs e)
        {
            new ModernDialog { Title = "Add account", Content = new LauncherAccountDetails(), Buttons = new Button[] { } }.ShowDialog();
        }

        private void btnEditAccount_Click(object sender, RoutedEventArgs e)
        {
            if (lstAccountList.SelectedItem is LauncherAccount acc)
            {
                new ModernDialog { Title = "Edit account", Content = new LauncherAccountDetails(acc), Buttons = new Button[] { } }.ShowDialog();
            }
        }

        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string caller = "") => this.PropertyChanged(this, new PropertyChangedEventArgs(caller));
    }
}
