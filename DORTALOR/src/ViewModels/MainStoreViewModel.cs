/*
 * Drives the store menu: two commands swap the page in the frame named "ContentFrame" through the
 * injected navigation service, and two open help pages in the default browser. Each private method
 * marked with RelayCommand gets a generated command property for binding, and the toolkit drops
 * the Async suffix, so NavigateToAddonStoreAsync is bound as NavigateToAddonStoreCommand.
 */
using CommunityToolkit.Mvvm.Input;
using MinionAPI;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Helpers;
using DORTALOR.Services;
using DORTALOR.Views;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using NLog.Targets.Wrappers;
using System;
using System.Configuration.Internal;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using Discord.WebSocket;
using System.Net.Mail;
using System.Web;
using Applications = System.Windows.Application;

namespace DORTALOR.ViewModels
{
    public partial class MainStoreViewModel
    {
        private readonly INavigationService _navigationService;

        public MainStoreViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        [RelayCommand]
        private async Task NavigateToPage(string targetPage)
        {
            // The frame name has to match the name of a frame known to the navigation service, or
            // the page has nowhere to load.
            await _navigationService.NavigateAsync(targetPage, "ContentFrame");
        }

        [RelayCommand]
        private async Task NavigateToAddonStoreAsync()
        {
            // The path is an application-relative XAML resource, so it breaks if the view file is
            // moved or renamed.
            await NavigateToPage("/Views/AddonStoreView.xaml");
        }

        [RelayCommand]
        private async Task NavigateToKeycodeStoreAsync()
        {
            await NavigateToPage("/Views/KeycodeStoreView.xaml");
        }

        [RelayCommand]
        private void InfoKeycodes()
        {
            // UseShellExecute must be true on .NET for a URL to open in the default browser; with
            // false, Process.Start treats the URL as an executable path and throws.
            var psi = new ProcessStartInfo
            {
                FileName = "https://wiki.botstore.example/doku.php?id=howtobuy#bot_keycode_information",
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        [RelayCommand]
        private void InfoAddons()
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://wiki.botstore.example/doku.php?id=howtobuy#store_and_addons",
                UseShellExecute = true
            };
            Process.Start(psi);
        }
    }
}
