/*
 * Shopping cart page code-behind whose only logic opens hyperlink targets through the system
 * shell.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DORTALOR.Views
{
    /// <summary>
    /// Interaction logic for ShoppingCartStoreView.xaml
    /// </summary>
    public partial class ShoppingCartStoreView : Page
    {
        public ShoppingCartStoreView()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // A blank URI is thrown so that it takes the same console-logging path as a failed
                // launch.
                if (string.IsNullOrWhiteSpace(e.Uri.ToString()))
                {
                    throw new ArgumentException("URL cannot be empty.");
                }

                // UseShellExecute passes the URL to the shell, which opens the default handler for
                // its scheme.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = e.Uri.ToString(),
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to open URL: " + ex.Message);
            }
        }
    }
}
