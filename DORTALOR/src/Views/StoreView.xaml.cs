/*
 * Store page whose view model comes from the service provider. It listens for categories added to
 * the navigated trail and, when the view model allows it, fades in and slides up the newest one.
 * On each visit it clears the selected addon, restores the category list if it is empty, and shows
 * the info dialog until the user accepts it once. Declining the dialog sends the user to the main
 * view.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using CommunityToolkit.Mvvm.Messaging;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using DORTALOR.Api.Model;
using DORTALOR.Controls;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Helpers;
using DORTALOR.Messaging;
using DORTALOR.Settings;
using DORTALOR.Services;
using DORTALOR.ViewModels;

namespace DORTALOR.Views;

public partial class StoreView : Page, FirstFloor.ModernUI.Windows.IContent
{
    /// <summary>
    /// Holds the most recently created instance.
    /// </summary>
    public static StoreView View;
    
    public StoreView()
    {
        InitializeComponent();
        View = this;
        DataContext = App.ServiceProvider.GetRequiredService<StoreViewModel>();

        StoreViewModel viewModel = DataContext as StoreViewModel;
        if (viewModel != null)
        {
            // Each page instance subscribes once, in its constructor.
            viewModel.NavigatedCategories.CollectionChanged += NavigatedCategories_CollectionChanged;
        }
    }
    
    private void NavigatedCategories_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Goes on if DataContext isn't a StoreViewModel; only an explicit false flag skips the
        // animation.
        if (DataContext is StoreViewModel viewModel && !viewModel.AnimateNavCategories) return;

        if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count > 0)
        {
            // Treats the added item as the last one, and takes the index now, before the deferred
            // lookup.
            int lastIndex = ((System.Collections.ObjectModel.ObservableCollection<AddonCategory>)sender).Count - 1;

            // Deferred so that the container for the new item exists by then; a null container is
            // skipped without animating.
            Dispatcher.InvokeAsync(() =>
            {
                FrameworkElement element = CategoriesItemsControl.ItemContainerGenerator.ContainerFromIndex(lastIndex) as FrameworkElement;
                if (element != null)
                {
                    AnimateLastItem(element);
                }
            });
        }
    }

    private void AnimateLastItem(FrameworkElement element)
    {
        if (element == null) return;
        
        // Replaces any other transform, so the TranslateTransform.Y path below resolves.
        if (element.RenderTransform is not TranslateTransform)
        {
            element.RenderTransform = new TranslateTransform();
        }

        DoubleAnimation opacityAnimation = new DoubleAnimation
        {
            From = 0.0,
            To = 1.0,
            Duration = TimeSpan.FromSeconds(2)
        };

        // Starts 30 units below its place and moves up over the same 2 seconds as the fade.
        DoubleAnimation slideAnimation = new DoubleAnimation
        {
            From = 30,
            To = 0,
            Duration = TimeSpan.FromSeconds(2)
        };

        Storyboard storyboard = new Storyboard();
        storyboard.Children.Add(opacityAnimation);
        storyboard.Children.Add(slideAnimation);

        Storyboard.SetTarget(opacityAnimation, element);
        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));

        Storyboard.SetTarget(slideAnimation, element);
        Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

        storyboard.Begin();
    }

    public void OnNavigatedTo(FirstFloor.ModernUI.Windows.Navigation.NavigationEventArgs e)
    {
        App.ServiceProvider.GetRequiredService<AddonDetailViewModel>().SelectedAddon = null;

        StoreViewModel storeViewModel = App.ServiceProvider.GetRequiredService<StoreViewModel>();
        // A null collection doesn't compare equal to zero, so it isn't reset.
        if (storeViewModel.NavigatedCategories?.Count == 0)
        {
            storeViewModel.ResetCategories();
        }

        if (!DortaLorSettings.Instance.ReadStoreInfo)
        {
            StoreInfoDialog dlg = new StoreInfoDialog();
            ModernDialog dialog = new ModernDialog
            {
                Title = DORTALOR.Core.Resources.Languages.Resources.BasicInformation,
                Content = dlg,
                ResizeMode = ResizeMode.CanResizeWithGrip
            };
            // Limits the buttons to OK and Cancel.
            dialog.Buttons = new Button[] { dialog.OkButton, dialog.CancelButton };
            dialog.ShowDialog();

            // Only an OK result sets the flag, so the dialog comes back on later visits until it
            // is accepted.
            if (dialog.DialogResult.Value)
            {
                DortaLorSettings.Instance.ReadStoreInfo = true;
            }
            else
            {
                // Otherwise navigates to the main view.
                NavigationCommands.GoToPage.Execute(new Uri("/Views/MainView.xaml", UriKind.Relative), this);
            }
        }
    }

    public void OnNavigatingFrom(FirstFloor.ModernUI.Windows.Navigation.NavigatingCancelEventArgs e) { }

    public void OnFragmentNavigation(FirstFloor.ModernUI.Windows.Navigation.FragmentNavigationEventArgs e) { }

    public void OnNavigatedFrom(FirstFloor.ModernUI.Windows.Navigation.NavigationEventArgs e) { }
}
