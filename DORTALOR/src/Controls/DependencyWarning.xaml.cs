/*
 * Lists the missing dependencies of the add-on being added to the cart; IsCancelled tells the store
 * whether the user gave up. Closing the dialog without a choice counts as cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using DORTALOR.ViewModels;

namespace DORTALOR.Controls
{
    public partial class DependencyWarning : UserControl
    {
        public bool IsCancelled { get; private set; } = true;

        public DependencyWarning(StoreViewModel storeViewModel)
        {
            InitializeComponent();
            DataContext = storeViewModel;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
