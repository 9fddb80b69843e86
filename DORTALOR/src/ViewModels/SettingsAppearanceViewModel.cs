/*
 * Holds the appearance page's choices for accent colour, theme and font size, along with the
 * option lists the page offers. The constructor starts from AppearanceManager's current values.
 * Each toolkit-generated change hook stores the new value in DortaLorSettings and then applies it
 * to AppearanceManager, so the window changes as soon as a choice is made. The hooks run only when
 * a value actually changes. Seeding in the constructor therefore also writes any current value
 * that differs from the field default back into the settings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FirstFloor.ModernUI.Presentation;
using DORTALOR.Core.Resources.Languages;
using DORTALOR.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DORTALOR.ViewModels
{
    public partial class SettingsAppearanceViewModel : ObservableObject
    {
        [ObservableProperty]
        private System.Windows.Media.Color selectedAccentColor;

        [ObservableProperty]
        private Uri selectedTheme;

        [ObservableProperty]
        private FontSize selectedFontSize;

        public SettingsAppearanceViewModel()
        {
            SelectedAccentColor = AppearanceManager.Current.AccentColor;
            SelectedFontSize = AppearanceManager.Current.FontSize;
            SelectedTheme = AppearanceManager.Current.ThemeSource;
        }

        /// <summary>
        /// Fixed palette exposed through AccentColors; blank lines only group the entries, and any
        /// colour set through SelectedAccentColor is accepted whether or not it is listed.
        /// </summary>
        private readonly System.Windows.Media.Color[] accentColors = {
            System.Windows.Media.Color.FromRgb(0x19, 0x74, 0xaf),
            System.Windows.Media.Color.FromRgb(0x30, 0xbc, 0xef),
            System.Windows.Media.Color.FromRgb(0x33, 0x99, 0x33),
            System.Windows.Media.Color.FromRgb(0x8C, 0xbf, 0x26),
            System.Windows.Media.Color.FromRgb(0xf0, 0x96, 0x09),
            System.Windows.Media.Color.FromRgb(0xff, 0x45, 0x00),
            System.Windows.Media.Color.FromRgb(0xE5, 0x14, 0x00),
            System.Windows.Media.Color.FromRgb(0xFF, 0x00, 0x97),
            System.Windows.Media.Color.FromRgb(0xa2, 0x00, 0xff),

            System.Windows.Media.Color.FromRgb(0xa4, 0xc4, 0x00),
            System.Windows.Media.Color.FromRgb(0x60, 0xa9, 0x17),
            System.Windows.Media.Color.FromRgb(0x00, 0x8a, 0x00),
            System.Windows.Media.Color.FromRgb(0x00, 0xab, 0xa9),
            System.Windows.Media.Color.FromRgb(0x1b, 0xa1, 0xe2),
            System.Windows.Media.Color.FromRgb(0x00, 0x50, 0xef),

            System.Windows.Media.Color.FromRgb(0x6a, 0x00, 0xff),
            System.Windows.Media.Color.FromRgb(0xaa, 0x00, 0xff),
            System.Windows.Media.Color.FromRgb(0xf4, 0x72, 0xd0),
            System.Windows.Media.Color.FromRgb(0xd8, 0x00, 0x73),
            System.Windows.Media.Color.FromRgb(0xa2, 0x00, 0x25),

            System.Windows.Media.Color.FromRgb(0xe5, 0x14, 0x00),
            System.Windows.Media.Color.FromRgb(0xfa, 0x68, 0x00),
            System.Windows.Media.Color.FromRgb(0xf0, 0xa3, 0x0a),
            System.Windows.Media.Color.FromRgb(0xe3, 0xc8, 0x00),
            System.Windows.Media.Color.FromRgb(0x82, 0x5a, 0x2c),

            System.Windows.Media.Color.FromRgb(0x6D, 0x87, 0x64),
            System.Windows.Media.Color.FromRgb(0x64, 0x76, 0x87),
            System.Windows.Media.Color.FromRgb(0x76, 0x60, 0x8a),
            System.Windows.Media.Color.FromRgb(0x87, 0x79, 0x4e),
        };

        /// <summary>
        /// Maps localized labels to theme sources; only dark and light are offered, while
        /// SelectedTheme takes any Uri.
        /// </summary>
        private readonly IDictionary<string, Uri> themes = new Dictionary<string, Uri>
        {
            { Resources.ColorDark, AppearanceManager.DarkThemeSource },
            { Resources.ColorLight, AppearanceManager.LightThemeSource },
        };

        /// <summary>
        /// Maps localized labels to font sizes; only Small and Large are offered.
        /// </summary>
        private readonly IDictionary<string, FontSize> fontSizes = new Dictionary<string, FontSize>
        {
            { Resources.FontSmall, FontSize.Small },
            { Resources.FontLarge, FontSize.Large },
        };

        public IDictionary<string, Uri> Themes
        {
            get { return this.themes; }
        }

        public IDictionary<string, FontSize> FontSizes
        {
            get { return this.fontSizes; }
        }

        public System.Windows.Media.Color[] AccentColors
        {
            get { return this.accentColors; }
        }

        // Settings -> Appearance -> Color, Theme, Font
        partial void OnSelectedAccentColorChanged(System.Windows.Media.Color value)
        {
            // The unqualified Color here is System.Drawing.Color, so the WPF colour is copied
            // channel by channel with alpha kept, e.g. A=255, R=0x19, G=0x74, B=0xAF gives the
            // same ARGB value.
            DortaLorSettings.Instance.Appearance.Color = Color.FromArgb(value.A, value.R, value.G, value.B);
            AppearanceManager.Current.AccentColor = value;
        }

        partial void OnSelectedThemeChanged(Uri value)
        {
            // The theme Uri is stored unchanged, then applied.
            DortaLorSettings.Instance.Appearance.Theme = value;
            AppearanceManager.Current.ThemeSource = value;
        }

        partial void OnSelectedFontSizeChanged(FontSize value)
        {
            // Stored first and then applied, in the same order as colour and theme.
            DortaLorSettings.Instance.Appearance.FontSize = value;
            AppearanceManager.Current.FontSize = value;
        }
    }
}
