/*
 * Loads the settings page markup and keeps the newest instance in the static View field.
 */
using System.Windows.Controls;

namespace DORTALOR.Views
{
    public partial class SettingsView : Page
    {
        public static SettingsView View;

        public SettingsView()
        {
            InitializeComponent();
            View = this;
        }
    }
}
