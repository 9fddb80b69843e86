/*
 * Code-behind for the store page; its only logic opens clicked hyperlinks with the system's
 * default handler.
 */
using System;
using System.Windows.Controls;

namespace DORTALOR.Views
{
    /// <summary>
    /// Interaction logic for MainStoreView.xaml
    /// </summary>
    public partial class MainStoreView : Page
    {
        public MainStoreView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shell execution hands the URL to its default handler. A blank URL throws into the catch,
        /// and every failure, that one included, is only written to the console and never reaches
        /// the caller.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Open the URL in the default browser
                if (string.IsNullOrWhiteSpace(e.Uri.ToString()))
                {
                    throw new ArgumentException("URL cannot be empty.");
                }

                System.Diagnostics.Process.Start(
                    new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = e.Uri.ToString(),
                        UseShellExecute = true
                    });
            }
            catch (Exception ex)
            {
                // Log any error that might occur
                Console.WriteLine("Failed to open URL: " + ex.Message);
            }
        }
    }
}
