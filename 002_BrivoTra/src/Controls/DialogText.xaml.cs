using System.Windows;
using System.Windows.Controls;

namespace BrivoTra.Controls
{
    public partial class DialogText : UserControl
    {
        /// <summary>
        /// Registered under the name "Text"; markup sets it as Text, not TextContent.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("Text", typeof(string), typeof(DialogText), new PropertyMetadata(string.Empty));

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
        /// Copied once when loaded; later changes are not shown.
        /// </summary>
        private void DialogText_Loaded(object sender, RoutedEventArgs e)
        {
            Text.Text = TextContent;
        }
    }
}
