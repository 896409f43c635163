using System.Windows.Controls;
using System.Windows.Input;

using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// The FOD Error Prompt, exists to signal any errors or issues or pending errors to the user
    /// </summary>
    public partial class FOD_ErrorPrompt : UserControl
    {
        /// <summary>
        /// Decides whether OK closes the whole application or only this prompt; the main window
        /// acts on it.
        /// </summary>
        private bool IsFatal = false;

        /// <summary>
        /// Creates a new error prompt with the specified text, and a close button which closes the updater if "Fatal" is true, and just closed itself otherwise.
        /// </summary>
        /// <param name="Text">The error text to display in the window</param>
        /// <param name="Fatal">The boolean which signals whether the button will close the window or the updater</param>
        public FOD_ErrorPrompt(string Text, bool Fatal)
        {
            InitializeComponent();
            Background.Source = ResourceService.LoadImage(StateService.PausePromptBackgroundImage.Url);
            IsFatal = Fatal;
            this.Text.Text = Text;
        }

        /// <summary>
        /// The prompt does not remove itself; the main window closes it and, when fatal, ends the
        /// application.
        /// </summary>
        private void FOD_OK_Click(object sender, MouseButtonEventArgs e)
        {
            StateService.MainWindow.CloseErrorPrompt(IsFatal);
        }
    }
}
