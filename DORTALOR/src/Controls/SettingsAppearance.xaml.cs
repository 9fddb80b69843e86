/*
 * Settings page control with no logic of its own beyond loading its XAML layout.
 */
using System.Windows.Controls;
using DORTALOR.Core.Resources;
using DORTALOR.ViewModels;

namespace DORTALOR.Controls
{
    public partial class SettingsAppearance : System.Windows.Controls.UserControl
    {
        public SettingsAppearance() {
            this.InitializeComponent();
        }
    }
}
