/*
 * Wraps a markup element named Button in a user control. The control keeps its caption in a
 * dependency property, copies that caption into the element once the control has loaded, and shows
 * the hand cursor over the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaktionslogik für DialogButton.xaml
    /// </summary>
    public partial class DialogButton : UserControl
    {

        /// <summary>
        /// Registered under the name "Text" with an empty-string default, so an unset caption reads
        /// as "" and not as null.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register
        (
            "Text",
            typeof(string),
            typeof(DialogButton),
            new PropertyMetadata(string.Empty)
        );

        public string TextContent
        {
            get { return (string)GetValue(DialogButton.TextContentProperty); }
            set { SetValue(DialogButton.TextContentProperty, value); }
        }

        public DialogButton()
        {
            InitializeComponent();
            
        }

        private void DialogButton_Loaded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("# Button loaded");
            // Copies the caption once, at load time, after values set in markup are already in
            // place.
            Button.Text = TextContent;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
    }
}
