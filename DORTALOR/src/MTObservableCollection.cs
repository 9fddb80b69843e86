/*
 * An ObservableCollection that may be changed from any thread: when the application has a WPF
 * dispatcher and the change comes from another thread, CollectionChanged is raised on the
 * dispatcher. Without WPF (tests, tools) it behaves as a plain ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace DORTALOR;

public class MTObservableCollection<T> : ObservableCollection<T>
{
    private static readonly bool HasWpf = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");

    public MTObservableCollection()
    {
    }

    public MTObservableCollection(IEnumerable<T> items) : base(items)
    {
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (HasWpf && RaiseOnDispatcher(e))
            return;
        base.OnCollectionChanged(e);
    }

    /// <summary>
    /// Kept apart so that the WPF types are only loaded when WPF is there.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool RaiseOnDispatcher(NotifyCollectionChangedEventArgs e)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
            return false;
        dispatcher.Invoke(() => base.OnCollectionChanged(e));
        return true;
    }
}
