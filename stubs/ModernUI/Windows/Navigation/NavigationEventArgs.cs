// Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): the arguments of ModernFrame's navigation hooks.
using FirstFloor.ModernUI.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Navigation;

public enum NavigationType
{
    New,
    Back
}

public class NavigationEventArgs : EventArgs
{
    public ModernFrame Frame { get; init; }

    public NavigationType NavigationType { get; init; }
}

public class NavigatingCancelEventArgs : NavigationEventArgs
{
    public bool Cancel { get; set; }
}

public class FragmentNavigationEventArgs : EventArgs
{
}
