/*
 * Shows store information with a link that opens outside the application.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using DORTALOR.ViewModels;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DORTALOR
{
    public partial class StoreInfoDialog : UserControl
    {
        public StoreInfoDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Setting UseShellExecute to true lets the shell open the address with its default
            // handler. On .NET it defaults to false, so starting a web address as a file would
            // fail.
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.ToString(),
                UseShellExecute = true
            });
        }
    }
}
