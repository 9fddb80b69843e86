/*
 * Updater page code-behind that only loads its markup.
 */
using System.Windows.Controls;

namespace DORTALOR.Views
{
    public partial class UpdaterView : Page
    {
        public UpdaterView()
        {
            InitializeComponent();
        }
    }
}
