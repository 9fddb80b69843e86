// Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): a title link and its list; no WPF types.
using System.Collections.ObjectModel;

namespace FirstFloor.ModernUI.Presentation;

public class Link
{
    public string DisplayName { get; set; }

    public Uri Source { get; set; }
}

public class LinkCollection : ObservableCollection<Link>
{
}
