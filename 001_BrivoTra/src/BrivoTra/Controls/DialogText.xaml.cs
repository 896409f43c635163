/*
 * Shows a caption in a user control: the string held in a dependency property is copied into the
 * markup element named Text once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaktionslogik für DialogText.xaml
    /// </summary>
    public partial class DialogText : UserControl
    {

        /// <summary>
        /// Registered as "Text" with an empty-string default, so an unset caption shows as an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register
        (
            "Text", 
            typeof(string), 
            typeof(DialogText),
            new PropertyMetadata(string.Empty)
        );

        public string TextContent
        {
            get { return (string)GetValue(DialogText.TextContentProperty); }
            set { SetValue(DialogText.TextContentProperty, value); }
        }

        public DialogText()
        {
            InitializeComponent();
        }

        private void DialogText_Loaded(object sender, RoutedEventArgs e)
        {
            Text.Text = TextContent;
        }
    }
}
