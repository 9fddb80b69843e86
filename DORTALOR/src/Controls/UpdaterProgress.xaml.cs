/*
 * Progress of an update: the file, the counter, the percentage and the speed that UpdateHelper
 * sets on the updater's view model.
 */
using System.Windows.Controls;

namespace DORTALOR.Controls
{
    public partial class UpdaterProgress : UserControl
    {
        public UpdaterProgress()
        {
            InitializeComponent();
        }
    }
}
