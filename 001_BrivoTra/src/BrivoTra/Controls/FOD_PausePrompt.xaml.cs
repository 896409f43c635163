/*
 * A confirmation prompt with a localized title and message over a configured background image. OK
 * pauses the download and closes the prompt, while Cancel only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_PausePrompt.xaml
    /// </summary>
    public partial class FOD_PausePrompt : UserControl
    {
        public FOD_PausePrompt()
        {
            InitializeComponent();
            
            Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage.Url);
            Background.Margin = StateService.PausePromptBackgroundImage.Margin;
            
            Title.Text = ResourceService.GetString("PausePromptTitle");
            Text.Text = ResourceService.GetString("PauseMessage");
            
            // The configured margin is used only when grid info exists and its margin is not all
            // zero; the same margin then goes to both buttons.
            if (StateService.PausePromptGridInfo != null && StateService.PausePromptGridInfo.Margin != new Thickness(0, 0, 0, 0))
            {
                OkButton.Margin = StateService.PausePromptGridInfo.Margin;
                CancelButton.Margin = StateService.PausePromptGridInfo.Margin;
            }
        }

        private void FOD_Cancel_Click(object sender, MouseButtonEventArgs e)
        {
            StateService.MainWindow.ClosePausePrompt();
        }

        private void FOD_OK_Click(object sender, MouseButtonEventArgs e)
        {
            // The download is paused before the prompt is closed.
            StateService.MainWindow.PauseDownload();
            StateService.MainWindow.ClosePausePrompt();
        }
    }
}
