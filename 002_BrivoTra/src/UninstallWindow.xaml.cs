/*
 * Shows the uninstall prompt and runs the removal when the user confirms. The constructor wires
 * UninstallService's progress callbacks to UninstallProgressControl, and Init fills the texts from
 * ResourceService with English fallbacks. OkButton_MouseDown runs each removal step in its own try
 * block, so a failing step reports an error while the next still runs, and then marks completion.
 * Closing the window or cancelling shuts down the whole application.
 */
using BrivoTra.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Controls;

namespace BrivoTra
{
    /// <summary>
    /// Interaktionslogik für UninstallWindow.xaml
    /// </summary>
    public partial class UninstallWindow : Window
    {
        internal bool UIDisabled;
        bool IsUninstallComplete = false;
        private bool screenshot = false;

        public UninstallWindow()
        {
            InitializeComponent();
            ApperanceService.InitDownloaderApperance(this);
            ApperanceService.SetDownloaderNavigationLinks(this);
            // Assigned in the constructor, before any OK click can reach RemoveGame, so these
            // method references are in place when UninstallService runs.
            UninstallService.FileCountReported = UninstallProgressControl.SetUninstallCount;
            UninstallService.FileRemoved = UninstallProgressControl.SetUninstall;
        }

        static public string DownloaderVersion = "v1.1.1";
        private void Init(object sender, RoutedEventArgs e)
        {
            BackgroundImage.Source = ResourceService.MW_BackgroundImage;

            string uninstallText = ResourceService.GetString("Uninstall");
            // Same fallback rule as for other texts: a result equal to the key counts as missing
            // and the English default is used.
            if (uninstallText.Equals("Uninstall"))
            {
                uninstallText = "Do you want to remove the game and all files and folders belonging to it?";
            }
            DialogUninstall.TextContent = uninstallText;

            string keepScreenshots = ResourceService.GetString("KeepScreenshots");
            if (keepScreenshots.Equals("KeepScreenshots"))
            {
                keepScreenshots = "Keep screenshots directory";
            }
            KeepScreenshots.Text = keepScreenshots;
        }

        /// <summary>
        /// Function is used to layout the image links
        /// </summary>
        /// <param name="sender">"Image Link" which is iliterated</param>
        /// <param name="e">Empty param</param>
        public void IL_Loaded(object sender, RoutedEventArgs e)
        {
            FOD_ImageLink imageLink = sender as FOD_ImageLink;
            imageLink.Margin = new Thickness(StateService.LinksStartXOffset, 50, 0, 0);
            imageLink.Visibility = Visibility.Visible;
            // StateService.LinksStartXOffset is shared state: each link is placed at the current
            // offset, 50 pixels down, and the offset then grows by its width plus 15. Starting at
            // 0, links 80 and 60 wide sit at 0 and 95, leaving 170. Nothing in this class resets
            // it.
            StateService.LinksStartXOffset += (int)imageLink.ActualWidth + 15;
        }

        private void Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Minimize(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Moving function is used for dragging window location
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                try
                {
                    // DragMove throws when the left button is no longer pressed, and that case is
                    // simply ignored.
                    DragMove();
                }
                catch { }
            }
        }

        /// <summary>
        /// Closing ends the program as Cancel does; the hidden splash would keep it running.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void Checkbox_Handle(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            // Reading Value assumes IsChecked is not null, which holds for a two-state checkbox;
            // the flag is later passed to RemoveGame as the keep-screenshots choice.
            this.screenshot = box.IsChecked.Value;
        }

        private void OkButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TrackingService.Uninstall();
            ProgressControl.StartUninstall();
            UninstallProgressControl.StartUninstall();
            // Both buttons stay disabled afterwards, so the removal cannot be run a second time or
            // cancelled from this window.
            OkButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            string uninstallErrorMsg = "An unexpected error occurred while uninstalling the game. Please retry or do manual remove";
            try
            {
                // Order of steps: registry entries, Start menu shortcuts, the resume desktop
                // shortcut, the desktop shortcut, then the game files. A failure is logged, shown
                // in a message box and replaces the dialog text.
                UninstallService.DeleteRegistryEntries();
            }
            catch (Exception ex)
            {
                TrackingService.Exception(ex);
                DialogUninstall.TextContent = uninstallErrorMsg;
                MessageBox.Show(uninstallErrorMsg);
            }
            try
            {
                UtilService.RemoveStartMenuShortcuts();
            }
            catch (Exception ex)
            {
                TrackingService.Exception(ex);
                DialogUninstall.TextContent = uninstallErrorMsg;
                MessageBox.Show(uninstallErrorMsg);
            }
            try
            {
                UtilService.DeleteResumeDesktopShortcut();
            }
            catch (Exception ex)
            {
                TrackingService.Exception(ex);
                DialogUninstall.TextContent = uninstallErrorMsg;
                MessageBox.Show(uninstallErrorMsg);
            }
            try
            {
                UtilService.DeleteDesktopShortcut();
            }
            catch (Exception ex)
            {
                TrackingService.Exception(ex);
                DialogUninstall.TextContent = uninstallErrorMsg;
                MessageBox.Show(uninstallErrorMsg);
            }
            try
            {
                UninstallService.RemoveGame(this.screenshot);
            }
            catch (Exception ex)
            {
                TrackingService.Exception(ex);
                DialogUninstall.TextContent = uninstallErrorMsg;
                MessageBox.Show(uninstallErrorMsg);
            }

            // "Done!" is appended even after a failed step, below whichever text is current, the
            // prompt or the error message.
            DialogUninstall.TextContent = DialogUninstall.TextContent + "\nDone!";
            ProgressControl.UninstallComplete();
        }

        private void CancelButton_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            System.Windows.Application.Current.Shutdown();
            this.Hide();            
        }
    }
}
