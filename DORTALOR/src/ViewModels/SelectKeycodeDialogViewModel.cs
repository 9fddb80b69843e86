/*
 * Backs the dialog for choosing an activation key for the account it was built with. The key list
 * is rebuilt on every read from the shared store's keys: only unexpired keys for the account's
 * game or for no game, narrowed by an optional prefix search. Each read also repairs the
 * selection. Changing Search, refreshing or adding a key raises change notification for MinionKeys
 * so the view reads it again. Save copies the chosen key onto the account and closes the hosting
 * dialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace DORTALOR.ViewModels
{
    public partial class SelectKeycodeDialogViewModel : ObservableObject
    {
        private readonly LauncherAccountDetails parentAccountDetails;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MinionKeys))]
        private string search;

        [ObservableProperty]
        private MinionKey selectedMinionKey;

        [ObservableProperty]
        private string keycode;

        public SelectKeycodeDialogViewModel(LauncherAccountDetails parentAccountDetails)
        {
            this.parentAccountDetails = parentAccountDetails;
        }

        public IEnumerable<MinionKey> MinionKeys
        {
            get
            {
                var availableKeycodes = App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionKeycodes.Where(p =>
                {
                    // A key with no game fits any account; otherwise the account needs a positive
                    // ProductID whose ProductIDGameName entry contains the key's game, so
                    // ProductID 0 shows only game-less keys.
                    return !p.isExpired && (p.game == null || (parentAccountDetails.CurrentLauncherAccount.ProductID > 0 && Constants.ProductIDGameName[parentAccountDetails.CurrentLauncherAccount.ProductID].Contains(p.game)));
                });

                if (!string.IsNullOrEmpty(Search))
                {
                    // Prefix match that ignores case under the current culture, e.g. "ab" keeps
                    // "ABC-123" but drops "X-AB".
                    availableKeycodes = availableKeycodes.Where(p => p.keycode.StartsWith(Search, StringComparison.CurrentCultureIgnoreCase));
                }

                // Materialized once so the selection check and the returned list see the same
                // items.
                var currentItems = availableKeycodes.ToArray();
                // Keeps the selection only while it survives the filter; otherwise takes the first
                // match, or null when nothing matches.
                if (SelectedMinionKey == null || !currentItems.Contains(SelectedMinionKey))
                {
                    SelectedMinionKey = currentItems.FirstOrDefault();
                }

                return currentItems;
            }
        }


        [RelayCommand]
        private void Save(UserControl control)
        {
            if (SelectedMinionKey != null && parentAccountDetails != null)
            {
                parentAccountDetails.CurrentLauncherAccount.Keycode = SelectedMinionKey.keycode;
            }

            if (control.Parent is ModernDialog dialog)
            {
                dialog.Close();
            }
        }

        [RelayCommand]
        private void Cancel(UserControl control)
        {
            if (control.Parent is ModernDialog dialog)
            {
                dialog.Close();
            }
        }

        [RelayCommand]
        private async Task RefreshKeycode()
        {
            await App.ServiceProvider.GetRequiredService<StoreViewModel>().UpdateKeycodesAsync();
            OnPropertyChanged(nameof(MinionKeys));
        }

        [RelayCommand]
        private async Task AddKeycode()
        {
            if (!string.IsNullOrEmpty(Keycode))
            {
                // The entered text is trimmed before activation; the keys are then reloaded and
                // the list re-read.
                MinionAPI.MinionAddonManager.Instance.ActivateKeycode(Keycode.Trim());
                await App.ServiceProvider.GetRequiredService<StoreViewModel>().UpdateKeycodesAsync();
                OnPropertyChanged(nameof(MinionKeys));
            }
        }
    }
}
