/*
 * Pending orders page code-behind whose constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORTALOR.Views
{
    /// <summary>
    /// Interaction logic for OrdersStoreView.xaml
    /// </summary>
    public partial class PendingOrderStoreView : Page
    {
        public PendingOrderStoreView()
        {
            InitializeComponent();
        }
    }
}
