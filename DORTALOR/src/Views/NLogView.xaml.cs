/*
 * Loads the log page markup and stores the newest instance in the static View field.
 */
using System.Windows.Controls;

namespace DORTALOR.Views
{
    public partial class NLogView : Page
    {
        public static NLogView View;

        public NLogView()
        {
            InitializeComponent();
            View = this;
        }
    }
}
