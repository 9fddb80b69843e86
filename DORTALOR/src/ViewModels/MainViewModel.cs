/*
 * Holds the main window's state: the title-bar links, a list of Discord messages and the steps
 * that run after sign-in. UpdateTitleLinks switches between a full signed-in menu and a login/help
 * pair, depending on the addon manager's credentials. After sign-in, ChecksumKey reinstalls
 * add-ons through the store view model when the key checksum has changed, and AfterLogin loads
 * product keys, checks for updates and then starts the launcher's background tasks. LoadTest
 * fetches one forum page and parses it with HtmlAgilityPack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using FirstFloor.ModernUI.Presentation;
using FirstFloor.ModernUI.Windows.Controls;
using DORTALOR.Helpers;
using DORTALOR.Services;
using MinionAPI;
using Discord.WebSocket;
using HtmlAgilityPack;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.IO;
using static DORTALOR.Constants;
using DORTALOR.Settings;
using System.Configuration.Internal;
using DORTALOR.ViewModels;
using DORTALOR.Views;
using Logger = NLog.ILogger;
using DORTALOR.Core.Resources.Languages;

namespace DORTALOR.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// The ObservableProperty attribute generates the Messages and MessageToSend properties
        /// with change notification.
        /// </summary>
        [ObservableProperty] private ObservableCollection<DiscordMessage> _messages = [];
        [ObservableProperty] private string _messageToSend;

        private LinkCollection _titleLinks;

        public IRelayCommand FetchMessagesCommand { get; }

        private bool _showShoppingCartIcon;

        private readonly StoreViewModel _storeViewModel;
        private readonly UpdaterViewModel _updaterViewModel;
        private readonly LauncherViewModel _launcherViewModel;
        private readonly INavigationService _navigationService;
        private readonly DiscordSocketClient _client;

        public MainViewModel(StoreViewModel storeViewModel, UpdaterViewModel updaterViewModel, LauncherViewModel launcherViewModel, INavigationService navigationService)
        {
            _storeViewModel = storeViewModel;
            _updaterViewModel = updaterViewModel;
            _launcherViewModel = launcherViewModel;
            _navigationService = navigationService;
            _discordHelper = new DiscordHelper(UpdateMessages, LogMessage);
            FetchMessagesCommand = new AsyncRelayCommand(_discordHelper.FetchMessagesAsync);
            _ = StartBot();
        }

        public async Task StartBot()
        {
            await _discordHelper.StartBotAsync();
        }
        private readonly DiscordHelper _discordHelper;
        private void UpdateMessages(List<DiscordMessage> messages)
        {
            // A bound ObservableCollection may only change on the UI thread, and Invoke blocks the
            // caller until the whole list has been replaced.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Messages.Clear();
                foreach (var message in messages)
                {
                    Messages.Add(message);
                }
            });
        }
        private void LogMessage(string log)
        {
            LogManager.GetLogger("Discord").Info(log);
        }

        public void UpdateTitleLinks()
        {
            // Assigning a new collection through the setter raises PropertyChanged, so the title
            // bar rebinds; the links added afterwards go into that same bound instance.
            TitleLinks = [];
            // Signed-in means the addon manager has both a non-empty Secret and a non-empty Uid;
            // if either is empty, only Login and Help are shown.
            if (!string.IsNullOrEmpty(MinionAddonManager.Instance.Secret) && !string.IsNullOrEmpty(MinionAddonManager.Instance.Uid))
            {
                ShowShoppingCartIcon = true;
                TitleLinks.Add(new Link { DisplayName = Resources.Cart, Source = new Uri("/Views/ShoppingCartStoreView.xaml", UriKind.Relative) });
                TitleLinks.Add(new Link { DisplayName = Resources.Updater, Source = new Uri("/Views/UpdaterView.xaml", UriKind.Relative) });
                TitleLinks.Add(new Link { DisplayName = Resources.Settings, Source = new Uri("/Views/SettingsView.xaml", UriKind.Relative) });
                TitleLinks.Add(new Link { DisplayName = Resources.Logs, Source = new Uri("/Views/NLogView.xaml", UriKind.Relative) });
                // Help is an absolute web address, while every other link is a relative
                // application resource.
                TitleLinks.Add(new Link { DisplayName = Resources.Help, Source = new Uri("https://www.botstore.example") });
                return;
            }
            ShowShoppingCartIcon = false;
            TitleLinks.Add(new Link { DisplayName = Resources.Login, Source = new Uri("/Views/LoginView.xaml", UriKind.Relative) });
            TitleLinks.Add(new Link { DisplayName = Resources.Help, Source = new Uri("https://www.botstore.example") });
        }

        public LinkCollection TitleLinks
        {
            get => _titleLinks;
            set => SetProperty(ref _titleLinks, value);
        }

        public bool ShowShoppingCartIcon
        {
            get => _showShoppingCartIcon;
            set => SetProperty(ref _showShoppingCartIcon, value);
        }

        public async Task ChecksumKey()
        {
            string checksum = await MinionAddonManager.Instance.GetChecksumKeyAsync();
            // On the first run nothing is saved yet, so the current checksum is stored first; the
            // comparison below then matches and no reinstall happens.
            if (string.IsNullOrEmpty(DortaLorSettings.Instance.KeyChecksum))
            {
                DortaLorSettings.Instance.KeyChecksum = checksum;
                DortaLorSettings.Instance.SaveSettings();
            }

            // For example, with "A" saved and "B" returned, add-ons are reinstalled and "B" is
            // saved; if ReinstallAddons throws, "A" stays saved and the next call retries.
            if (checksum != DortaLorSettings.Instance.KeyChecksum)
            {
                await _storeViewModel.ReinstallAddons();
            }
            DortaLorSettings.Instance.KeyChecksum = checksum;
            DortaLorSettings.Instance.SaveSettings();
        }

        public async Task AfterLogin()
        {
            // This view model is taken from the application's service provider when the method
            // runs, not from the constructor.
            var keycodeStoreViewModel = App.ServiceProvider.GetRequiredService<KeycodeStoreViewModel>();
            await keycodeStoreViewModel.InitializeProductKeysAsync();
            await _updaterViewModel.CheckForUpdatesAsync(false);
            // The launcher tasks start only after product keys and the update check have finished.
            _launcherViewModel.StartUDPListenerTask();
            _launcherViewModel.StartLauncherKeepAliveTask();
        }

        public void LoadTest()
        {
            try
            {
                // The request uses HTTP/1.0, a 5-second timeout and German as the preferred
                // response language.
                var request = (HttpWebRequest)WebRequest.Create("https://www.botstore.example/thread-8266-lastpost.html");
                request.ProtocolVersion = HttpVersion.Version10;

                request.Method = "GET";
                request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
                request.Timeout = 5000;
                request.Headers.Add("Accept-Language:de-de,de;q=0.8,en-us;q=0.5,en;q=0.3");

                using var response = (HttpWebResponse)request.GetResponse();
                var res = new StreamReader(response.GetResponseStream()).ReadToEnd();
                var htmlDocument = new HtmlDocument();

                htmlDocument.LoadHtml(res);

                // If nothing matches, HtmlAgilityPack's SelectNodes returns null and the loop
                // throws, which ends up in the catch below.
                var forenposts = htmlDocument.DocumentNode.SelectNodes("//div[@id='posts']//table");
                foreach (var node in forenposts)
                {
                    var nodes = node.SelectNodes("//tr//td//span[@class='smalltext']");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including timeouts and parse errors, is written to the console
                // and swallowed, so the method never throws to its caller.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
