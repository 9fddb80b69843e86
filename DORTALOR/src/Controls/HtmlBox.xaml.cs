/*
 * Shows an HTML text (Html) in its Browser.
 */
using System.Windows;
using System.Windows.Controls;

namespace DORTALOR.Controls
{
    public partial class HtmlBox : UserControl
    {
        /// <summary>
        /// Setting Html navigates Browser to the new text; a null or empty value shows an empty
        /// page instead.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.Register(nameof(Html), typeof(string), typeof(HtmlBox),
            new PropertyMetadata(null, (d, e) => ((HtmlBox)d).Browser.NavigateToString(string.IsNullOrEmpty((string)e.NewValue) ? "<html></html>" : (string)e.NewValue)));

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// The callback only fires when Html changes from its null default, so until Html is set
        /// the Browser stays blank.
        /// </summary>
        public HtmlBox()
        {
            InitializeComponent();
        }
    }
}
