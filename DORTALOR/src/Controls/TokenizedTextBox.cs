/*
 * Supplies the parts of a tag-style text box: a shared Delete routed command, a TokenItem content
 * control with a TokenKey dependency property, and a Token that pairs an item with a key ending in
 * its delimiter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORTALOR.Controls
{
    public static class TokenizedTextBoxCommands
    {
        /// <summary>
        /// There is one static instance, so every binding or handler for Delete refers to the same
        /// command object.
        /// </summary>
        private static RoutedCommand _deleteCommand = new RoutedCommand();
        public static RoutedCommand Delete
        {
            get { return _deleteCommand; }
        }
    }

    public class TokenItem : ContentControl
    {
        public static readonly DependencyProperty TokenKeyProperty;
        static TokenItem()
        {
            // TokenKey defaults to null. Overriding DefaultStyleKey makes WPF look up a default
            // style keyed by the TokenItem type.
            TokenKeyProperty = DependencyProperty.Register("TokenKey", typeof(string), typeof(TokenItem),
                new UIPropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TokenItem),
            new FrameworkPropertyMetadata(typeof(TokenItem)));
        }

        public string TokenKey
        {
            get { return (string)GetValue(TokenKeyProperty); }
            set { SetValue(TokenKeyProperty, value); }
        }
    }

    internal class Token
    {
        public string Delimiter { get; private set; }
        public object Item { get; set; }

        private string _tokenKey;
        public string TokenKey
        {
            get
            {
                return _tokenKey;
            }
            set
            {
                // Appends the delimiter on every set: value "abc" with delimiter ";" stores
                // "abc;". Reading the key and setting it back adds a second delimiter.
                _tokenKey = string.Format("{0}{1}", value, Delimiter);
            }
        }

        public Token(string delimiter)
        {
            Delimiter = delimiter;
        }
    }
}
