/*
 * Drives the sign-in screen: it either signs in automatically from saved credentials or takes a
 * name and password from the form, then loads store and account data and sends the content frame
 * to the updater or the main page. The constructor resolves the view models from the app's service
 * container and calls Initialize, which does nothing unless a saved UId and secret both exist. A
 * successful manual login saves those values and calls Initialize again, so both paths end in the
 * same load-and-navigate sequence. Language and region buttons pass their choice to the view model
 * bound as DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Languages = DORTALOR.Core.Resources.Languages.Resources;
using DORTALOR.Services;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using NLog;
using DORTALOR.Api.Model;
using MinionAPI;

namespace DORTALOR.Views
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl, IContent
    {
        private readonly MainViewModel _mainViewModel;
        private readonly StoreViewModel _storeViewModel;
        private readonly LauncherViewModel _launcherViewModel;
        private readonly UpdaterViewModel _updaterViewModel;
        private readonly MultiBoxViewModel _multiBoxViewModel;
        private readonly INavigationService _navigationService;
        private readonly LoginViewModel _loginViewModel;

        /// <summary>
        /// Points at the most recently constructed login view; each new instance overwrites it.
        /// </summary>
        public static LoginView View;

        public LoginView()
        {
            InitializeComponent();

            _mainViewModel = App.ServiceProvider.GetRequiredService<MainViewModel>();
            _storeViewModel = App.ServiceProvider.GetRequiredService<StoreViewModel>();
            _launcherViewModel = App.ServiceProvider.GetRequiredService<LauncherViewModel>();
            _updaterViewModel = App.ServiceProvider.GetRequiredService<UpdaterViewModel>();
            // GetService, unlike GetRequiredService, returns null when the type is not registered,
            // so this field and the navigation service may be null.
            _multiBoxViewModel = App.ServiceProvider.GetService<MultiBoxViewModel>();
            _loginViewModel = App.ServiceProvider.GetRequiredService<LoginViewModel>();
            _navigationService = App.ServiceProvider.GetService<INavigationService>();
            View = this;

            // Only the name is prefilled; the password box always starts empty.
            txtLogin.Text = DortaLorSettings.Instance.Username;

            Initialize();
        }

        /// <summary>
        /// Async void, so callers cannot await it: the constructor and the login handler both
        /// return before loading finishes. It runs only when both a saved Secret and a saved UId
        /// are non-empty; otherwise the form is left as it is.
        /// </summary>
        private async void Initialize()
        {
            // Auto-login in to the Minion API
            if (string.IsNullOrEmpty(DortaLorSettings.Instance.Secret) == false && string.IsNullOrEmpty(DortaLorSettings.Instance.UId) == false)
            {
                // The saved credentials are copied into the manager first, before any of the
                // awaited loads below.
                MinionAddonManager.Instance.Uid = DortaLorSettings.Instance.UId;
                MinionAddonManager.Instance.Secret = DortaLorSettings.Instance.Secret;

                //Replace the login button temporarily with a rotating icon
                ProgBar.Visibility = Visibility.Visible;
                _loginViewModel.UpdateVisibilityBools();

                //First load the list of products
                lblResult.Content = Languages.CheckingForUpdates;
                // Product data, then the account list, then the title links; each step waits for
                // the one before it.
                await _storeViewModel.UpdateProductDataAsync();
                lblResult.Content = Languages.LoadingSettings;

                await _launcherViewModel.LoadAccountList();
                _mainViewModel.UpdateTitleLinks();

                LogManager.GetLogger("Login").Info("Ready...");

                //Load mods information, and then proceed to the update or main view
                try
                {
                    // Only the steps in this try are covered: a failure here is logged, a message
                    // is shown, and the process ends with exit code 1.
                    await _mainViewModel.ChecksumKey();
                    lblResult.Content = "Checking addons...";
                    await _mainViewModel.AfterLogin();
                    // If UpdateAvailableList has any entries at this point, the user goes to the
                    // updater; if it is empty, straight to the main page.
                    string view = _updaterViewModel.UpdateAvailableList.Any() ? "/Views/UpdaterView.xaml" : "/Views/MainView.xaml"; 
                    await _navigationService.NavigateAsync(view, "ContentFrame");
                    lblResult.Content = "";
                    brdResult.Visibility = Visibility.Collapsed;
                    ProgBar.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger("Login").Error(ex);
                    MessageBox.Show("An error occurred when trying to log in. Please retry.");
                    Environment.Exit(1);
                }
            }
            
        }

        #region Inherited IContent functions
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        { }

        /// <summary>
        /// Empties the password box on leaving, so it is blank when the view is shown again.
        /// </summary>
        public void OnNavigatedFrom (NavigationEventArgs e)
        {
            // clear password
            txtPassword.Clear();
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Reads ModernFrame's non-public history field by reflection and empties it, leaving
            // no earlier pages to go back to; if the field is absent or is not a Stack<Uri>, this
            // step is skipped.
            FieldInfo historyField = typeof(ModernFrame).GetField("history",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance);
            if (historyField != null)
            {
                Stack<Uri> navigationHistory = historyField.GetValue(e.Frame) as Stack<Uri>;
                navigationHistory?.Clear();
            }
            _loginViewModel.UpdateVisibilityBools();
        }

        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        { }
        #endregion

        #region Gui events
        private async void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // A blank name or password returns without any message.
            if (txtLogin.Text.Length == 0 || txtPassword.Password.Length == 0)
            {
                return;
            }

            // Stays disabled for the whole attempt and is re-enabled at the end on every outcome,
            // failures included.
            btnLogin.IsEnabled = false;

            string login = txtLogin.Text;
            string password = txtPassword.Password;
    
            // The name is stored in memory now and written to disk only by a later SaveSettings
            // call.
            DortaLorSettings.Instance.Username = login;

            // Task.Run with a lambda that returns a task unwraps it, so loginTask completes with
            // the login's own MinionLoginResult.
            var loginTask = Task.Run(() =>
            {
                return MinionAddonManager.Instance.DoLoginAsync(login, password);
            });

            brdResult.Visibility = Visibility.Visible;
            lblResult.Content = Languages.LoginInProgress;

            await loginTask;

            // Handle Login success
            MinionLoginResult result = loginTask.Result;
            // loginTask has already completed, so Result does not block. A null result wipes all
            // saved credentials and saves the empty values, which stops auto-login on the next
            // start.
            if (result == null)
            {
                lblResult.Content = Languages.UnrecoverableServerError;
                DortaLorSettings.Instance.Signature = "";
                DortaLorSettings.Instance.UId = "";
                DortaLorSettings.Instance.Secret = "";
                DortaLorSettings.Instance.Username = "";
                DortaLorSettings.Instance.SaveSettings();
            }
            else
            {
                // Only the exact string "ok" counts as success; any other value is shown as a
                // failed login and the settings are left untouched.
                if (result.result == "ok")
                {
                    DortaLorSettings.Instance.Signature = result.sig;
                    DortaLorSettings.Instance.UId = result.id;
                    // The secret is read back from the manager after DoLoginAsync, not taken from
                    // the result.
                    DortaLorSettings.Instance.Secret = MinionAddonManager.Instance.Secret;
                    DortaLorSettings.Instance.SaveSettings();

                    lblResult.Content = Languages.LoginSuccessfull;
                
                    // Not awaited: with UId and Secret just saved, it starts the auto-login
                    // sequence while this handler goes on to re-enable the button.
                    Initialize();
                }
                else
                {
                    lblResult.Content = Languages.LoginFailed;
                }
            }

            btnLogin.IsEnabled = true;
        }
        
        private void btnLanguage_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the button actually clicked, so one handler serves every language
            // button.
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                LoginViewModel viewModel = DataContext as LoginViewModel;
                if (viewModel != null)
                {
                    //set language
                    switch (button.Name)
                    {
                        case "btnChinese":
                            viewModel.SetLanguage("zh-CN");
                            break;
                        case "btnGerman":
                            viewModel.SetLanguage("de-DE");
                            break;
                        case "btnKorean":
                            viewModel.SetLanguage("ko-KR");
                            break;
                        case "btnEnglish":
                            viewModel.SetLanguage("en-US");
                            break;
                        // Any button name not listed falls back to en-US.
                        default:
                            viewModel.SetLanguage("en-US");
                            break;
                    }
                }
            }
        }

        private void btnRegion_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (button != null)
            {
                LoginViewModel viewModel = DataContext as LoginViewModel;
                if (viewModel != null)
                {
                    //set region
                    switch (button.Name)
                    {
                        case "btnRegionAsia":
                            viewModel.SetRegion(Constants.MinionRegion.HONGKONG);
                            break;
                        case "btnRegionUS":
                            viewModel.SetRegion(Constants.MinionRegion.US);
                            break;
                        // Any other button name selects EU.
                        default:
                            viewModel.SetRegion(Constants.MinionRegion.EU);
                            break;
                    }
                }
                // Focus moves to the name box even when DataContext is not a LoginViewModel.
                txtLogin.Focus();
            }
        }

        private void pwBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && btnLogin.IsEnabled)
            {
                // Enter in the password box reuses the click handler, including its empty-field
                // check, unless a sign-in is already running; the call is not awaited.
                btnLogin_Click(this, new RoutedEventArgs());
            }
        }
        private void loginBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in the name box only moves focus to the password box.
                txtPassword.Focus();
            }
        }
        #endregion
    }
}
