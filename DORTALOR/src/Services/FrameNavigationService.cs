/*
 * Switches a named ModernFrame in the main window's template to a relative page URI, returning
 * silently when the window or frame is not found; only the Source change goes through the UI
 * dispatcher.
 */
using FirstFloor.ModernUI.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace DORTALOR.Services;

public class FrameNavigationService : INavigationService
{
    public async Task NavigateAsync(string targetPage, string targetFrame)
    {
        if (Application.Current.MainWindow is not MainWindow mainWindow)
            return;

        if (mainWindow.Template.FindName(targetFrame, mainWindow) is not ModernFrame contentFrame)
            return;

        await Application.Current.Dispatcher.InvokeAsync(() =>
        {
            contentFrame.Source = new Uri(targetPage, UriKind.Relative);
        });
    }
}
