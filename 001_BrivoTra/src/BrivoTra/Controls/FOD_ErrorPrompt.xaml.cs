/*
 * A message prompt that shows the given text on the pause prompt's background image. On OK it asks
 * the main window to close it, passing along whether the error was fatal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ErrorPrompt.xaml
    /// </summary>
    public partial class FOD_ErrorPrompt : UserControl
    {
        private bool IsFatal;

        public FOD_ErrorPrompt(string Text, bool Fatal)
        {
            InitializeComponent();

            Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage.Url);

            IsFatal = Fatal;
            this.Text.Text = Text;
        }

        private void FOD_OK_Click(object sender, MouseButtonEventArgs e)
        {
            StateService.MainWindow.CloseErrorPrompt(IsFatal);
        }
    }
}
