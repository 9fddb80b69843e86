/*
 * Holds the appearance settings in two shapes. AppearanceSettings_Old is the type the legacy
 * binary settings file is read into. AppearanceSettings carries the same three values under
 * MessagePack keys 0 to 2 for the new output. Both constructors set the same default color, dark
 * theme and large font, so a fresh instance of either holds identical values.
 */
using System;
using System.Drawing;
using FirstFloor.ModernUI.Presentation;
using MessagePack;

namespace OldDataConverter
{
    using System;

    [Serializable]
    public class AppearanceSettings_Old
    {
        public System.Drawing.Color Color { get; set; }
        public Uri Theme { get; set; }
        public FirstFloor.ModernUI.Presentation.FontSize FontSize { get; set; }

        public AppearanceSettings_Old()
        {
            Color = System.Drawing.Color.FromArgb(255, 27, 161, 226);
            Theme = FirstFloor.ModernUI.Presentation.AppearanceManager.DarkThemeSource;
            FontSize = FirstFloor.ModernUI.Presentation.FontSize.Large;
        }
    }
    [MessagePackObject]
    [Serializable]
    public class AppearanceSettings
    {
        [Key(0)]
        public System.Drawing.Color Color { get; set; }

        [Key(1)]
        public Uri Theme { get; set; }

        [Key(2)]
        public FirstFloor.ModernUI.Presentation.FontSize FontSize { get; set; }

        public AppearanceSettings()
        {
            Color = System.Drawing.Color.FromArgb(255, 27, 161, 226);
            Theme = FirstFloor.ModernUI.Presentation.AppearanceManager.DarkThemeSource;
            FontSize = FirstFloor.ModernUI.Presentation.FontSize.Large;
        }
    }
}
