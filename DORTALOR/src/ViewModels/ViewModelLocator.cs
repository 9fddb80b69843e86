/*
 * Gives XAML bindings one property per screen model, each resolved from the application's service
 * provider at the moment it is read. The provider is captured once in the constructor, so
 * App.ServiceProvider must be set before the first locator is created; otherwise only a console
 * message is written and every later property read fails. Whether a read returns a fresh or a
 * shared model depends on how each type was registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace DORTALOR.ViewModels;

public class ViewModelLocator
{
    private IServiceProvider _serviceProvider;

    public ViewModelLocator()
    {
        if (App.ServiceProvider == null)
        {
            Console.WriteLine("ServiceProvider is not initialized. Ensure it is set in App.OnStartup.");
        }

        _serviceProvider = App.ServiceProvider;
    }

    /// <summary>
    /// GetRequiredService throws InvalidOperationException when the type was never registered,
    /// rather than returning null.
    /// </summary>
    public MainViewModel Main => _serviceProvider.GetRequiredService<MainViewModel>();

    public MultiBoxViewModel MultiBox => _serviceProvider.GetRequiredService<MultiBoxViewModel>();

    public AddonDetailViewModel AddonDetail => _serviceProvider.GetRequiredService<AddonDetailViewModel>();

    public StoreViewModel Store => _serviceProvider.GetRequiredService<StoreViewModel>();
    
    public UpdaterViewModel Updater => _serviceProvider.GetRequiredService<UpdaterViewModel>();
    
    public ShoppingCartStoreViewModel ShoppingCart => _serviceProvider.GetRequiredService<ShoppingCartStoreViewModel>();
    
    public KeycodeStoreViewModel Keycode => _serviceProvider.GetRequiredService<KeycodeStoreViewModel>();
    
    public OrdersViewModel Orders => _serviceProvider.GetRequiredService<OrdersViewModel>();
    
    public MainStoreViewModel MainStore => _serviceProvider.GetRequiredService<MainStoreViewModel>();
    
    public LoginViewModel Login => _serviceProvider.GetRequiredService<LoginViewModel>();
    
    public NLogViewModel NLog => _serviceProvider.GetRequiredService<NLogViewModel>();
    
    public LauncherViewModel Launcher => _serviceProvider.GetRequiredService<LauncherViewModel>();
    
    public SettingsAppearanceViewModel SettingsAppearance => _serviceProvider.GetRequiredService<SettingsAppearanceViewModel>();
}
