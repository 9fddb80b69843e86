/*
 * Shows the page's embedded browser when an addon page is navigated to and hides it as soon as
 * navigation away begins; the other navigation hooks do nothing.
 */
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Controls;
using DORTALOR.Settings;
using NLog;

namespace DORTALOR.Views;

public partial class AddonDetail : Page, FirstFloor.ModernUI.Windows.IContent
{
    public AddonDetail()
    {
        InitializeComponent();
    }

    public void OnFragmentNavigation(FirstFloor.ModernUI.Windows.Navigation.FragmentNavigationEventArgs e) { }

    public void OnNavigatedFrom(FirstFloor.ModernUI.Windows.Navigation.NavigationEventArgs e) { }

    public void OnNavigatedTo(FirstFloor.ModernUI.Windows.Navigation.NavigationEventArgs e)
    {
        HtmlBox.Browser.Visibility = System.Windows.Visibility.Visible;
    }

    /// <summary>
    /// Hidden rather than collapsed, so the browser keeps its layout space while it isn't shown.
    /// </summary>
    public void OnNavigatingFrom(FirstFloor.ModernUI.Windows.Navigation.NavigatingCancelEventArgs e)
    {
        HtmlBox.Browser.Visibility = System.Windows.Visibility.Hidden;
    }
}
