/*
 * App holds what the whole launcher shares: the service provider with the view models and the
 * navigation service, the AutoMapper mapper and the language switch. It is a plain static class,
 * so view models and tests reach it without WPF; the WPF application of App.xaml is LauncherApp.
 * LauncherApp sets up NLog (log page target and log file), loads the settings (which
 * runs the converter on an old settings.dat), builds the services and the log page's view model,
 * applies the saved language, starts the store client and shows the main window on the login page.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using AutoMapper;
using DORTALOR.Api.Model;
using DORTALOR.Models;
using DORTALOR.Services;
using DORTALOR.Settings;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using MinionAPI;
using NLog;
using NLog.Config;
using NLog.Targets;
using Languages = DORTALOR.Core.Resources.Languages.Resources;

namespace DORTALOR
{
    public static class App
    {
        public static IServiceProvider ServiceProvider { get; set; }

        public static readonly IMapper mapper = new MapperConfiguration(cfg => cfg.CreateMap<OrderSummary, OrderSummaryModel>()).CreateMapper();

        public static System.Windows.Application Current => System.Windows.Application.Current;

        /// <summary>
        /// Registers every view model and the navigation service as singletons, so views and view
        /// models share them. addViewModels adds those that hold WPF types.
        /// </summary>
        public static void ConfigureServices(Action<IServiceCollection> addViewModels = null)
        {
            var services = new ServiceCollection();
            services.AddSingleton<INavigationService, FrameNavigationService>();
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<LoginViewModel>();
            services.AddSingleton<StoreViewModel>();
            services.AddSingleton<AddonDetailViewModel>();
            services.AddSingleton<MainStoreViewModel>();
            services.AddSingleton<ShoppingCartStoreViewModel>();
            services.AddSingleton<KeycodeStoreViewModel>();
            services.AddSingleton<OrdersViewModel>();
            services.AddSingleton<UpdaterViewModel>();
            services.AddSingleton<LauncherViewModel>();
            services.AddSingleton<NLogViewModel>();
            addViewModels?.Invoke(services);
            ServiceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Sends every log event to the log page's NlogViewerTarget and to Logs/DORTALOR.log; it
        /// must run before NLogViewModel is built, which subscribes to the targets it finds.
        /// </summary>
        public static void ConfigureLogging()
        {
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, new NlogViewerTarget { Name = "viewer" });
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, new FileTarget("file")
            {
                FileName = Path.Combine(Constants.StartupPath, "Logs", "DORTALOR.log"),
                Layout = "${longdate} | ${level:uppercase=true} | ${logger} | ${message} ${exception}"
            });
            LogManager.Configuration = config;
        }

        /// <summary>
        /// Sets the culture the language resources are read in, e.g. "de-DE".
        /// </summary>
        public static void SetLanguage(string code)
        {
            var culture = CultureInfo.GetCultureInfo(code);
            Languages.Culture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }

    public partial class LauncherApp : Application
    {
        /// <summary>
        /// Runs before App.xaml's resources load, so the Locator finds the service provider.
        /// </summary>
        public LauncherApp()
        {
            App.ConfigureLogging();
            DortaLorSettings.Instance.LoadSettings();
            App.ConfigureServices(services =>
            {
                services.AddSingleton(_ => MultiBoxViewModel.Instance);
                services.AddSingleton<SettingsAppearanceViewModel>();
            });
            // Built now, so the log page holds everything logged from start-up on.
            App.ServiceProvider.GetRequiredService<NLogViewModel>();
            if (!string.IsNullOrEmpty(DortaLorSettings.Instance.Language))
            {
                App.SetLanguage(DortaLorSettings.Instance.Language);
            }
            MinionAddonManager.Instance.InitSSL();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
