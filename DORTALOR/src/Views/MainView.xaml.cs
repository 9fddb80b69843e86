/*
 * Code-behind for the main page: it keeps the chat list scrolled to the newest message, cancels
 * Back navigation away from the page, and opens hyperlinks with the default handler. The
 * constructor hooks the Messages collection of the MainViewModel found in DataContext.
 */
using System;
using System.Collections.Specialized;
using System.Net.Http;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Navigation;
using NLog;
using DORTALOR.Services;
using DORTALOR.ViewModels;
using System.Diagnostics;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime;
using FirstFloor.ModernUI.Windows.Controls;

namespace DORTALOR.Views
{
    public partial class MainView : Page, IContent
    {
        /// <summary>
        /// Holds the most recently constructed instance; each new one replaces it.
        /// </summary>
        public static MainView View;
        private readonly MainViewModel _mainViewModel;

        public MainView()
        {
            InitializeComponent();

            View = this;
            // The subscription below uses the DataContext set while InitializeComponent ran. A
            // null DataContext, or one that is not a MainViewModel, throws there.
            _mainViewModel = App.ServiceProvider.GetRequiredService<MainViewModel>();


            // Attach the CollectionChanged event of Messages
            ((MainViewModel)DataContext).Messages.CollectionChanged += Messages_CollectionChanged;
        }

        // Scroll down to reveal latest chat message added to the collection of messages
        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions trigger scrolling; removals, resets and moves leave the scroll
            // position alone.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Scroll to the last item after the new item is added
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (lstDiscord.Items.Count > 0)
                    {
                        // Items[^1] is the last item, for example index 9 of 10. Dispatcher.Invoke
                        // runs this on the UI thread and waits, so additions raised from another
                        // thread still reach the list. The count check skips an empty list.
                        lstDiscord.ScrollIntoView(lstDiscord.Items[^1]);
                    }
                });
            }
        }

        #region Inherited IContent functions
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        { }

        public void OnNavigatedFrom(NavigationEventArgs e)
        { }

        public void OnNavigatedTo(NavigationEventArgs e)
        { }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Back navigation is cancelled, so the previous page cannot be reached from here;
            // other navigation types go through.
            if (e.NavigationType == NavigationType.Back)
                e.Cancel = true;
        }
        #endregion

        #region GUI Events
        /// <summary>
        /// Same behavior as on the store page: shell execution opens the URL, and any error, a
        /// blank URL included, goes only to the console.
        /// </summary>
        public void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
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

        #endregion
    }
}
