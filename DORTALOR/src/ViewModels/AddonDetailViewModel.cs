/*
 * Detail-panel view model for one selected add-on, whose commands forward to the StoreViewModel
 * passed to the constructor. The RelayCommand attributes generate AddToCartCommand,
 * InstallCommand, InfoCommand, RemoveCommand, UpdateCommand (the Async suffix is dropped) and
 * StartTrialCommand. The ObservableProperty fields generate bindable properties such as
 * SelectedAddon.
 */
using DORTALOR.Api.Model;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FirstFloor.ModernUI.Presentation;

namespace DORTALOR.ViewModels;

public partial class AddonDetailViewModel : ObservableObject
{
    [ObservableProperty]
    private bool updating;

    [ObservableProperty]
    private bool installing;

    [ObservableProperty]
    private bool removing;

    /// <summary>
    /// NotifyPropertyChangedFor makes each SelectedAddon change also raise HasSelectedItem, so
    /// bindings on that flag refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedItem))]
    private MinionAddon selectedAddon;

    [ObservableProperty]
    private bool hasNotes;

    private readonly ShoppingCartStoreViewModel _shoppingCartStoreViewModel;
    private readonly StoreViewModel _storeViewModel;

    public bool HasSelectedItem => SelectedAddon != null;

    public AddonDetailViewModel(StoreViewModel storeViewModel)
    {
        _storeViewModel = storeViewModel;
    }

    [RelayCommand]
    private async Task AddToCart()
    {
        // With nothing selected the command completes without calling the store.
        if (SelectedAddon != null)
        {
            await _storeViewModel.AddToCartAsync(SelectedAddon);
        }
    }

    [RelayCommand]
    private async Task Install()
    {
        await _storeViewModel.InstallAsync(SelectedAddon);
    }

    private bool CanInstall() => !Installing;

    [RelayCommand]
    private void Info()
    {
        _storeViewModel.Info(SelectedAddon);
    }

    [RelayCommand]
    private async Task Remove()
    {
        await _storeViewModel.Remove(SelectedAddon);
    }

    [RelayCommand]
    private async Task UpdateAsync()
    {
        await _storeViewModel.UpdateAsync(SelectedAddon);
    }

    private bool CanUpdate() => !Updating;

    [RelayCommand]
    private async Task StartTrial()
    {
        await _storeViewModel.StartTrial(SelectedAddon);
    }
}
