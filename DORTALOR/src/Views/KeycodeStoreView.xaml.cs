/*
 * Loads the page's markup and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using DORTALOR.ViewModels;

namespace DORTALOR.Views
{
    public partial class KeycodeStoreView : Page
    {
        public KeycodeStoreView()
        {
            this.InitializeComponent();
        }
    }
}
