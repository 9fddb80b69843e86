// Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): finds a named ModernFrame above an element.
using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Navigation;

public static class NavigationHelper
{
    /// <summary>
    /// Walks up the visual tree, falling back to the logical tree, to the first ModernFrame named
    /// name; null when there is none.
    /// </summary>
    public static ModernFrame FindFrame(string name, DependencyObject context)
    {
        while (context != null)
        {
            if (context is ModernFrame frame && frame.Name == name)
            {
                return frame;
            }
            context = (context is Visual ? VisualTreeHelper.GetParent(context) : null) ?? LogicalTreeHelper.GetParent(context);
        }
        return null;
    }
}
