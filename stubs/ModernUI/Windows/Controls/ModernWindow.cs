/*
 * Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): the main window. Its template
 * (Themes/Generic.xaml) shows the title links, the window's content on the left and the ModernFrame
 * ContentFrame, whose Source is bound two-way to ContentSource. A title link with a relative URI
 * opens in that frame; an absolute one opens in the browser.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using FirstFloor.ModernUI.Presentation;

namespace FirstFloor.ModernUI.Windows.Controls;

public class ModernWindow : Window
{
    public static readonly DependencyProperty ContentSourceProperty = DependencyProperty.Register(nameof(ContentSource), typeof(Uri), typeof(ModernWindow));
    public static readonly DependencyProperty TitleLinksProperty = DependencyProperty.Register(nameof(TitleLinks), typeof(LinkCollection), typeof(ModernWindow));

    static ModernWindow()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
    }

    public ModernWindow()
    {
        CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, (s, e) =>
        {
            var uri = (Uri)e.Parameter;
            if (uri.IsAbsoluteUri)
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            else
            {
                ContentSource = uri;
            }
        }));
    }

    public Uri ContentSource
    {
        get => (Uri)GetValue(ContentSourceProperty);
        set => SetValue(ContentSourceProperty, value);
    }

    public LinkCollection TitleLinks
    {
        get => (LinkCollection)GetValue(TitleLinksProperty);
        set => SetValue(TitleLinksProperty, value);
    }
}
