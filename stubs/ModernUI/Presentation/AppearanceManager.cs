/*
 * Stand-in for FirstFloor.ModernUI (ModernUI.WPF, not served here): the theme, accent colour and
 * font size of the application. The static part holds no WPF type, so it loads without WPF; the
 * instance applies each value to Application.Current.Resources.
 */
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation;

public enum FontSize
{
    Small,
    Large
}

public class AppearanceManager
{
    public static readonly Uri DarkThemeSource = new("/FirstFloor.ModernUI;component/Assets/ModernUI.Dark.xaml", UriKind.Relative);
    public static readonly Uri LightThemeSource = new("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative);

    private static AppearanceManager current;
    private Uri themeSource;
    private FontSize fontSize;

    public static AppearanceManager Current => current ??= new AppearanceManager();

    /// <summary>
    /// Swaps the theme dictionary among the application's merged dictionaries.
    /// </summary>
    public Uri ThemeSource
    {
        get => themeSource;
        set
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            foreach (var old in dictionaries.Where(d => d.Source != null && (d.Source == themeSource || d.Source == DarkThemeSource || d.Source == LightThemeSource)).ToList())
            {
                dictionaries.Remove(old);
            }
            dictionaries.Add(new ResourceDictionary { Source = value });
            themeSource = value;
        }
    }

    public FontSize FontSize
    {
        get => fontSize;
        set
        {
            Application.Current.Resources["DefaultFontSize"] = value == FontSize.Large ? 15d : 12d;
            fontSize = value;
        }
    }

    public Color AccentColor
    {
        get => Application.Current.Resources["AccentColor"] is Color color ? color : default;
        set
        {
            Application.Current.Resources["AccentColor"] = value;
            Application.Current.Resources["Accent"] = new SolidColorBrush(value);
        }
    }
}
