/*
 * Shows the key code list in a dialog, with the given view model as the data context for all its
 * bindings.
 */
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using DORTALOR.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DORTALOR
{
    public partial class SelectKeycodeDialog : UserControl
    {
        public SelectKeycodeDialog(SelectKeycodeDialogViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
