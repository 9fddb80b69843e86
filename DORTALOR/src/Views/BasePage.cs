/*
 * Base page that listens for navigation messages and points the frame named in each message at the
 * target page's relative URI.
 */
using CommunityToolkit.Mvvm.Messaging;
using FirstFloor.ModernUI.Windows.Navigation;
using DORTALOR.Messaging;
using System;
using System.Windows.Controls;

namespace DORTALOR.Views;

public class BasePage : Page
{
    public BasePage()
    {
        // The registration is weak, so the messenger doesn't keep the page alive. Every live page
        // handles each message, and a frame that isn't found is ignored.
        WeakReferenceMessenger.Default.Register<NavigationMessage>(this, (recipient, message) =>
        {
            Uri pageUri = new Uri(message.TargetPage, UriKind.Relative);
            var frame = NavigationHelper.FindFrame(message.TargetFrame, this);
            if (frame is not null)
            {
                frame.Source = pageUri;
            }
        });
    }
}
