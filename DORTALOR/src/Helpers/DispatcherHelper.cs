using System.Windows;
using System.Windows.Threading;

namespace DORTALOR.Helpers
{
    /// <summary>
    /// Runs an action on the application's UI thread and waits for it.
    /// </summary>
    public static class DispatcherHelper
    {
        public static void Invoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application.Current.Dispatcher.Invoke(action, priority);
        }
    }
}
