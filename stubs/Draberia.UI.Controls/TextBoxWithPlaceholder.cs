// Stands in for the maker's Draberia.UI.Controls assembly (not to be had here): a small working
// replacement written from the program's callers.
using System.Windows;
using System.Windows.Controls;

namespace Draberia.UI.Controls
{
    /// <summary>
    /// A text box that shows its placeholder text while it is empty.
    /// </summary>
    public class TextBoxWithPlaceholder : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
            nameof(Placeholder), typeof(string), typeof(TextBoxWithPlaceholder), new PropertyMetadata(string.Empty));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public bool IsPlaceholderVisible => string.IsNullOrEmpty(Text);
    }
}
