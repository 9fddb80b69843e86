/*
 * Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): a modal dialog window that shows
 * its Content above a row of Buttons (none unless set). OkButton closes with DialogResult true,
 * CancelButton with false. ShowMessage shows a text with the buttons of a MessageBoxButton, on the
 * UI thread, and returns the one clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls;

public class ModernDialog : Window
{
    public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(nameof(Buttons), typeof(IEnumerable<Button>), typeof(ModernDialog));

    private Button okButton;
    private Button cancelButton;

    static ModernDialog()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDialog), new FrameworkPropertyMetadata(typeof(ModernDialog)));
    }

    /// <summary>
    /// Buttons starts empty here, so a dialog shows no button until one is set. ModernUI's
    /// ModernDialog instead starts with its CloseButton.
    /// </summary>
    public ModernDialog()
    {
        SizeToContent = SizeToContent.WidthAndHeight;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        if (Application.Current?.MainWindow is { IsVisible: true } main)
        {
            Owner = main;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }

    public IEnumerable<Button> Buttons
    {
        get => (IEnumerable<Button>)GetValue(ButtonsProperty);
        set => SetValue(ButtonsProperty, value);
    }

    public Button OkButton => okButton ??= CreateButton("OK", (s, e) => DialogResult = true, isDefault: true);

    public Button CancelButton => cancelButton ??= CreateButton("Cancel", (s, e) => DialogResult = false);

    private static Button CreateButton(string text, RoutedEventHandler click, bool isDefault = false)
    {
        var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0), IsDefault = isDefault };
        button.Click += click;
        return button;
    }

    public static MessageBoxResult ShowMessage(string text, string title, MessageBoxButton button = MessageBoxButton.OK, Window owner = null)
    {
        return Application.Current.Dispatcher.Invoke(() =>
        {
            var result = MessageBoxResult.None;
            var dialog = new ModernDialog
            {
                Title = title,
                Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 600 }
            };
            if (owner != null)
            {
                dialog.Owner = owner;
            }
            Button Answer(string label, MessageBoxResult value) => CreateButton(label, (s, e) =>
            {
                result = value;
                dialog.Close();
            });
            dialog.Buttons = button switch
            {
                MessageBoxButton.OK => [Answer("OK", MessageBoxResult.OK)],
                MessageBoxButton.OKCancel => [Answer("OK", MessageBoxResult.OK), Answer("Cancel", MessageBoxResult.Cancel)],
                MessageBoxButton.YesNo => [Answer("Yes", MessageBoxResult.Yes), Answer("No", MessageBoxResult.No)],
                _ => [Answer("Yes", MessageBoxResult.Yes), Answer("No", MessageBoxResult.No), Answer("Cancel", MessageBoxResult.Cancel)]
            };
            dialog.ShowDialog();
            return result;
        });
    }
}
