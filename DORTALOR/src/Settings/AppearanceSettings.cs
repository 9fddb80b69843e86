/*
 * Accent color, theme and font size stored by MessagePack under keys 0 to 2; new instances default
 * to the dark theme, large font and an opaque blue accent.
 */
using FirstFloor.ModernUI.Presentation;
using MessagePack;
using System.Drawing;

namespace DORTALOR.Settings;

[Serializable]
[MessagePackObject]
public class AppearanceSettings
{
    [Key(0)]
    public Color Color { get; set; }
    
    [Key(1)]
    public Uri Theme { get; set; }
    
    [Key(2)]
    public FontSize FontSize { get; set; }
    
    public AppearanceSettings()
    {
        Color = Color.FromArgb(255, 27, 161, 226);
        Theme = AppearanceManager.DarkThemeSource;
        FontSize = FontSize.Large;
    }
}
