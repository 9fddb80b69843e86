/*
 * Shows one update entry: its release notes, or its changed files with a box to leave each out.
 */
using System.Windows.Controls;

namespace DORTALOR
{
    public partial class UpdateDetailsDialog : UserControl
    {
        public UpdateDetailsDialog(UpdateEntryModel entry)
        {
            InitializeComponent();
            DataContext = entry;
        }
    }
}
