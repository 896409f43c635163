/*
 * Builds the pause dialog from shared StateService image settings and localized strings, and its
 * Cancel handler asks the main window to close the prompt.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_PausePrompt : UserControl
    {
        public FOD_PausePrompt()
        {
            InitializeComponent();
            Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage.Url);
            Background.Margin = StateService.PausePromptBackgroundImage.Margin;
            Title.Text = ResourceService.GetString("PausePromptTitle");
            Text.Text = ResourceService.GetString("PauseMessage");
            // The button margins change only when grid info exists and has a non-zero margin, and
            // then both buttons get the same value; otherwise the XAML margins stay.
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
        }
    }
}
