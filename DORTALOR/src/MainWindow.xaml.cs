/*
 * Hosts the main window. On creation it stores itself in a static field, ends leftover tool
 * processes, cleans update files and applies the saved theme, font size and accent colour. Each
 * return to the normal or maximised state restarts a one-second timer, so multibox unit positions
 * are recalculated once the changes settle. Closing is intercepted: settings are saved, tool
 * processes are ended, and a shutdown step removes the temp folders, stops background tasks and
 * exits the process. Menu text blocks navigate through the navigation service using the page key
 * held in their Tag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Helpers;
using DORTALOR.Services;
using DORTALOR.Settings;
using DORTALOR.ViewModels;

namespace DORTALOR
{
    public partial class MainWindow : ModernWindow
    {
        public static MainWindow View;

        private DispatcherTimer resizeTimer;

        public static string[] StartupArgs { get; private set; } = Array.Empty<string>();
        /// <summary>
        /// Looks up the frame by name in the window template. It is null until the template is
        /// applied, or if the named part isn't a ModernFrame.
        /// </summary>
        public ModernFrame NavigationFrame => this.Template.FindName("ContentFrame", this) as ModernFrame;
        public static bool isbeta = false;

        public MainWindow()
        {
            InitializeComponent();
            View = this;
            DoCleanup();
            // Starts disabled; only OnStateChanged starts it.
            resizeTimer = new DispatcherTimer();
            resizeTimer.Interval = new TimeSpan(0, 0, 1);
            resizeTimer.IsEnabled = false;
            resizeTimer.Tick += new EventHandler(ResizingDone);

            // Load settings
            AppearanceManager.Current.ThemeSource = DortaLorSettings.Instance.Appearance.Theme;
            AppearanceManager.Current.FontSize = DortaLorSettings.Instance.Appearance.FontSize;
            // Builds the colour from the four channels stored in the settings.
            AppearanceManager.Current.AccentColor = System.Windows.Media.Color.FromArgb(
                DortaLorSettings.Instance.Appearance.Color.A,
                DortaLorSettings.Instance.Appearance.Color.R,
                DortaLorSettings.Instance.Appearance.Color.G,
                DortaLorSettings.Instance.Appearance.Color.B);
        }
        
        private void DoCleanup()
        {
            MinionToolhelper.KillAllToolProcesses();
            UpdateHelper.CleanupFiles();
        }

        /// <summary>
        /// Stops the timer first, so the recalculation runs once per burst of state changes rather
        /// than every second.
        /// </summary>
        void ResizingDone(object sender, EventArgs e)
        {
            resizeTimer.Stop();
            MultiBoxViewModel.Instance.UpdateMultiBoxUnitPositions();
        }
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Maximized || WindowState == WindowState.Normal)
            {
                // Stopping and then starting resets the interval, so repeated changes within a
                // second push the tick back; the minimised state is ignored.
                resizeTimer.Stop();
                resizeTimer.Start();
            }
        }

        private void MainWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancels the normal close; the process ends instead through Environment.Exit in
            // CloseDelegate.
            e.Cancel = true;
            App.Current.MainWindow.WindowState = WindowState.Normal;
            
            DortaLorSettings.Instance.SaveSettings();
            MinionToolhelper.KillAllToolProcesses();
            
            DispatcherHelper.Invoke(()=> CloseDelegate(true), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Static, so it can be called without a window instance. Failures while deleting are
        /// swallowed, and if the first folder fails the second is not attempted. Background tasks
        /// are then stopped before the process exits with code 0.
        /// </summary>
        public static void CloseDelegate(bool deleteTempDirs = true)
        {
            try
            {
                if (deleteTempDirs)
                {
                    var tempDir = new DirectoryInfo(Constants.TempPath);
                    tempDir.Delete(true);
                    var tempUploadDir = new DirectoryInfo(Constants.TempUploadPath);
                    tempUploadDir.Delete(true);
                }
            }
            catch (Exception) { }

            App.ServiceProvider.GetRequiredService<UpdaterViewModel>().StopUpdateCheckTask();
            App.ServiceProvider.GetRequiredService<LauncherViewModel>().StopUDPListenerTask();
            App.ServiceProvider.GetRequiredService<LauncherViewModel>().StopLauncherKeepAliveTask();
            
            Environment.Exit(0);
        }

        private void ShowSubmenu(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Looks up StoreSubmenu in the sender's name scope; does nothing if the sender isn't a
            // StackPanel or the name isn't found.
            if (sender is StackPanel stp)
            {
                StackPanel? submenu = stp.FindName("StoreSubmenu") as StackPanel;
                if (submenu != null)
                {
                    submenu.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the submenu gives up its layout space.
        /// </summary>
        private void HideSubmenu(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (sender is StackPanel stp)
            {
                StackPanel? submenu = stp.FindName("StoreSubmenu") as StackPanel;
                if (submenu != null)
                {
                    submenu.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The TextBlock's Tag holds the page key, and an empty or missing tag is ignored. The
        /// navigation task isn't awaited, so the handler returns at once.
        /// </summary>
        public void Navigate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is TextBlock text)
            {
                var page = text.Tag?.ToString();
                if (!String.IsNullOrEmpty(page))
                {
                    App.ServiceProvider.GetRequiredService<INavigationService>()
                        .NavigateAsync(page, "ContentFrame");
                }
            }
        }
    }
}
