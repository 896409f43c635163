/*
 * A user control that shows a text label. The TextContent dependency property (registered as
 * "Text") is pushed into the inner Text element both at Loaded and through a change callback, so
 * the label follows the property after the first load as well.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrivoTra.Controls
{
    public partial class DialogText : UserControl
    {
        /// <summary>
        /// The default is string.Empty, and WPF raises TextContentChanged only when the value
        /// actually differs from the current one.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("Text", typeof(string), typeof(DialogText), new PropertyMetadata(string.Empty, TextContentChanged));

        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public DialogText()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copied when loaded; TextContentChanged shows later changes.
        /// </summary>
        private void DialogText_Loaded(object sender, RoutedEventArgs e)
        {
            Text.Text = TextContent;
        }

        /// <summary>
        /// The sender is cast to DialogText and the new value goes straight into the inner element,
        /// with no check for null.
        /// </summary>
        private static void TextContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DialogText)d).Text.Text = (string)e.NewValue;
        }
    }
}
