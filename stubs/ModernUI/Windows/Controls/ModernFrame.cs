/*
 * Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): a content control that shows the
 * page of a relative URI. Setting Source loads the page (once; later visits reuse it), asks the old
 * page through OnNavigatingFrom whether it may leave, then calls OnNavigatedFrom and OnNavigatedTo.
 * Left pages go on the history stack that BrowseBack pops; GoToPage navigates to the command's URI.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Navigation;

namespace FirstFloor.ModernUI.Windows.Controls;

public class ModernFrame : ContentControl
{
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(ModernFrame),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (o, e) => ((ModernFrame)o).OnSourceChanged((Uri)e.OldValue, (Uri)e.NewValue)));

    private readonly Stack<Uri> history = new();
    private readonly Dictionary<Uri, (object View, object Host)> pages = new();
    private object current;
    private NavigationType navigationType = NavigationType.New;
    private bool reverting;

    public ModernFrame()
    {
        CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, (s, e) => GoBack(), (s, e) => e.CanExecute = history.Count > 0));
        CommandBindings.Add(new CommandBinding(NavigationCommands.GoToPage, (s, e) => Source = e.Parameter as Uri ?? new Uri(e.Parameter.ToString(), UriKind.RelativeOrAbsolute)));
    }

    public Uri Source
    {
        get => (Uri)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    private void GoBack()
    {
        navigationType = NavigationType.Back;
        try
        {
            Source = history.Peek();
        }
        finally
        {
            navigationType = NavigationType.New;
        }
    }

    private void OnSourceChanged(Uri oldSource, Uri newSource)
    {
        if (reverting)
        {
            return;
        }
        NavigationType type = navigationType;

        if (current is IContent oldContent)
        {
            var args = new NavigatingCancelEventArgs { Frame = this, NavigationType = type };
            oldContent.OnNavigatingFrom(args);
            if (args.Cancel)
            {
                reverting = true;
                Source = oldSource;
                reverting = false;
                return;
            }
        }

        if (type == NavigationType.Back)
        {
            history.Pop();
        }
        else if (oldSource != null)
        {
            history.Push(oldSource);
        }

        object left = current;
        if (newSource != null && !pages.ContainsKey(newSource))
        {
            object view = Application.LoadComponent(newSource);
            // WPF lets a Page have only a Window or a Frame as parent, so a page is shown in a Frame.
            pages[newSource] = (view, view is Page p ? new Frame { Content = p, NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden } : view);
        }
        current = newSource == null ? null : pages[newSource].View;
        Content = newSource == null ? null : pages[newSource].Host;

        var navigated = new NavigationEventArgs { Frame = this, NavigationType = type };
        (left as IContent)?.OnNavigatedFrom(navigated);
        (current as IContent)?.OnNavigatedTo(navigated);
    }
}
