/*
 * A user control that shows a text label. The TextContent dependency property (registered under
 * the name "Text") is copied once into the inner Button element when the control loads, and the
 * cursor becomes a hand on hover.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrivoTra.Controls
{
    public partial class DialogButton : UserControl
    {
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("Text", typeof(string), typeof(DialogButton), new PropertyMetadata(string.Empty));

        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public DialogButton()
        {
            InitializeComponent();
        }

        private void DialogButton_Loaded(object sender, RoutedEventArgs e)
        {
            // The copy happens only here, so changes to TextContent after Loaded never reach
            // Button.Text.
            Button.Text = TextContent;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }
    }
}
