// Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): the hooks ModernFrame calls on the content it shows.
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows;

public interface IContent
{
    void OnFragmentNavigation(FragmentNavigationEventArgs e);

    void OnNavigatedFrom(NavigationEventArgs e);

    void OnNavigatedTo(NavigationEventArgs e);

    void OnNavigatingFrom(NavigatingCancelEventArgs e);
}
