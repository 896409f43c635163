/*
 * Sets up and runs the main installer window: it lays out the window's controls from layout
 * records held in StateService and adds a row of image links from ResourceService. It shows error
 * and pause prompts over a blurred background, and the UIDisabled flag makes the cursor, close and
 * minimize handlers ignore input while a prompt is open. When downloads finish it swaps the
 * download progress control for the extraction progress control, and extractor callbacks pass
 * their updates to that control through the dispatcher. Every exit path runs through
 * CleanupAndExit, which ends the tracking session, queues an application shutdown and then ends
 * the process in Exit. Init must be called after construction, because the constructor does not
 * load the XAML.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrivoTra.Services;
using BrivoTra.Controls;
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;

namespace BrivoTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private System.Threading.Thread tDownloadThread = null;

        /// <summary>
        /// Set while an error or pause prompt is open; the cursor, Close and Minimize handlers
        /// return early while it is true, and the closing methods of both prompts clear it.
        /// </summary>
        internal bool UIDisabled = false;
        /// <summary>
        /// Set by OnAllDownloadsComplete before Downloading is cleared, so both flags show that the
        /// download stage has ended.
        /// </summary>
        internal bool DownloadComplete = false;
        /// <summary>
        /// While true, the close button opens the pause prompt instead of exiting;
        /// OnAllDownloadsComplete sets it back to false.
        /// </summary>
        internal bool Downloading = false;

        /// <summary>
        /// The constructor leaves InitializeComponent to Init, so every named control stays null
        /// until Init has been called.
        /// </summary>
        public MainWindow()
        {
            
        }

        public void Init()
        {
            // Every control reference below, and in the rest of the class, depends on the XAML
            // being loaded here first.
            this.InitializeComponent();

            //Get BackgroundImage
            BackgroundImage.Source = ResourceService.MW_BackgroundImage;

            //Position PathSelector
            if (StateService.PathSelectorInfo != null)
            {
                // Only a configured path selector moves the content down by 80, which leaves room
                // for the top bar.
                MainContent.Margin = new Thickness(0, 80, 0, 0); // Move away from top bar

                // A zero Thickness is read as "not configured", so a layout record cannot force a
                // zero margin over the one set in XAML; the same rule applies to every control
                // below.
                if (StateService.PathSelectorInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    PickPathControl.Margin = StateService.PathSelectorInfo.Margin;
                // A Width or Height of 0 keeps the XAML size, so only non-zero values replace it.
                if (StateService.PathSelectorInfo.Width != 0) //Modify Width if greater than 0
                    PickPathControl.Width = StateService.PathSelectorInfo.Width;
                if (StateService.PathSelectorInfo.Height != 0) //Modify height if greater than 0
                    PickPathControl.Height = StateService.PathSelectorInfo.Height;
            }

            //Position Image Slider
            if (StateService.ImageSliderInfo != null)
            {
                if (StateService.ImageSliderInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    ImageSlider.Margin = StateService.ImageSliderInfo.Margin;
                if (StateService.ImageSliderInfo.Width != 0) //Modify Width if greater than 0
                    ImageSlider.Width = StateService.ImageSliderInfo.Width;
                if (StateService.ImageSliderInfo.Height != 0) //Modify height if greater than 0
                    ImageSlider.Height = StateService.ImageSliderInfo.Height;

                // The size is applied before this check, but a zero in either dimension still
                // collapses the slider; for example, Width 300 and Height 0 sets the width to 300
                // and hides the slider anyway.
                if (StateService.ImageSliderInfo.Width == 0 || StateService.ImageSliderInfo.Height == 0) //Hide it if width/height is empty/0
                {
                    ImageSlider.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            //Position Abort Button
            if (StateService.AbortButtonInfo != null)
            {
                // Any of the abort, next or progress layouts with a non-zero margin resets
                // BottomGrid to zero margin and a height of 145; the repeated blocks give the same
                // result, so their order does not matter.
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                {
                    BottomGrid.Margin = new Thickness(0, 0, 0, 0);//Move away from bottom
                    BottomGrid.Height = 145;
                }
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    bAbort.Margin = StateService.AbortButtonInfo.Margin;
                if (StateService.AbortButtonInfo.Width != 0) //Modify Width if greater than 0
                    bAbort.Width = StateService.AbortButtonInfo.Width;
                if (StateService.AbortButtonInfo.Height != 0) //Modify height if greater than 0
                    bAbort.Height = StateService.AbortButtonInfo.Height;
            }
            if (StateService.NextButtonInfo != null)
            {
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                {
                    BottomGrid.Margin = new Thickness(0, 0, 0, 0);//Move away from bottom
                    BottomGrid.Height = 145;
                }
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    bNext.Margin = StateService.NextButtonInfo.Margin;
                if (StateService.NextButtonInfo.Width != 0) //Modify Width if greater than 0
                    bNext.Width = StateService.NextButtonInfo.Width;
                if (StateService.NextButtonInfo.Height != 0) //Modify height if greater than 0
                    bNext.Height = StateService.NextButtonInfo.Height;
            }

            if (StateService.ProgressGridInfo != null)
            {
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                {
                    BottomGrid.Margin = new Thickness(0, 0, 0, 0);//Move away from bottom
                    BottomGrid.Height = 145;
                }
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    ProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                if (StateService.ProgressGridInfo.Width != 0) //Modify Width if greater than 0
                    ProgressControl.Width = StateService.ProgressGridInfo.Width;
                if (StateService.ProgressGridInfo.Height != 0) //Modify height if greater than 0
                    ProgressControl.Height = StateService.ProgressGridInfo.Height;

                // The extraction progress control gets the same layout as the download progress
                // control, because OnAllDownloadsComplete shows it in that control's place.
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists/extract
                    ExtractProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                if (StateService.ProgressGridInfo.Width != 0) //Modify Width if greater than 0/extract
                    ExtractProgressControl.Width = StateService.ProgressGridInfo.Width;
                if (StateService.ProgressGridInfo.Height != 0) //Modify height if greater than 0/extract
                    ExtractProgressControl.Height = StateService.ProgressGridInfo.Height;
            }


            if (StateService.PauseButtonInfo != null)
            {
                if (StateService.PauseButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    PauseButton.Margin = StateService.PauseButtonInfo.Margin;
                if (StateService.PauseButtonInfo.Width != 0) //Modify Width if greater than 0
                    PauseButton.Width = StateService.PauseButtonInfo.Width;
                if (StateService.PauseButtonInfo.Height != 0) //Modify height if greater than 0
                    PauseButton.Height = StateService.PauseButtonInfo.Height;
            }

            if (StateService.ResumeButtonInfo != null)
            {
                if (StateService.ResumeButtonInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    ResumeButton.Margin = StateService.ResumeButtonInfo.Margin;
                if (StateService.ResumeButtonInfo.Width != 0) //Modify Width if greater than 0
                    ResumeButton.Width = StateService.ResumeButtonInfo.Width;
                if (StateService.ResumeButtonInfo.Height != 0) //Modify height if greater than 0
                    ResumeButton.Height = StateService.ResumeButtonInfo.Height;
            }

            // The pause prompt grid follows the same zero-means-keep-XAML rule; ClosePausePrompt
            // and OpenPromptPause only change its visibility, never its layout.
            if (StateService.PausePromptGridInfo != null)
            {
                if (StateService.PausePromptGridInfo.Margin != new Thickness(0, 0, 0, 0)) //Modify margin if exists
                    PausePromptGrid.Margin = StateService.PausePromptGridInfo.Margin;
                if (StateService.PausePromptGridInfo.Width != 0) //Modify Width if greater than 0
                    PausePromptGrid.Width = StateService.PausePromptGridInfo.Width;
                if (StateService.PausePromptGridInfo.Height != 0) //Modify height if greater than 0
                    PausePromptGrid.Height = StateService.PausePromptGridInfo.Height;
            }

            //Set Window Title
            Title = StateService.GameName;

            //Init images/Links
            foreach (XO_Link l in ResourceService.GetLinkList())
            {
                FOD_ImageLink NewLink = new FOD_ImageLink(l);
                NewLink.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                NewLink.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Measuring with unbounded space lets the link work out its desired size before it
                // joins the panel.
                NewLink.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                // Kept hidden so the link never appears at its default position; IL_Loaded places
                // it and then makes it visible.
                NewLink.Visibility = System.Windows.Visibility.Hidden;
                // The handler reads StateService.LinksStartXOffset and moves it forward, so the
                // links are placed left to right in the order their Loaded events fire.
                NewLink.Loaded += new RoutedEventHandler(IL_Loaded);

                LinkMenu.Children.Add(NewLink);
            }
        }


        /// <summary>
        /// A fatal error ends the whole application; a non-fatal one undoes what OpenErrorPrompt
        /// set up: it removes the blur and the prompt and re-enables the UI.
        /// </summary>
        internal void CloseErrorPrompt(bool Fatal)
        {
            if (Fatal == true)
            {
                CleanupAndExit();
                return;
            }
            OverlayBlurBG.Radius = 0;
            // Removing the prompt control here keeps the prompts from stacking when a later error
            // opens a new one.
            ErrorPromptGrid.Children.Clear();
            UIDisabled = false;
            ErrorPromptGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        internal void OpenErrorPrompt(string Error, bool Fatal)
        {
            // Queued on the window's dispatcher so this can be called from a worker thread; the
            // method returns before the prompt is shown.
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                FOD_ErrorPrompt ErrorPrompt = new FOD_ErrorPrompt(Error, Fatal);
                ErrorPromptGrid.Children.Add(ErrorPrompt);
                UIDisabled = true;
                // Uses the same blur radius as the pause prompt; both close paths set it back to
                // 0.
                OverlayBlurBG.Radius = 9;
                ErrorPromptGrid.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        internal void ShowError()
        {
            // Show blocks until the user dismisses the box, so the process ends only after the
            // message has been acknowledged.
            MessageBox.Show(ResourceService.GetString("FailedToConnect") + " Please send the Actions.log file to talmenia!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Application.Current.Shutdown();
            }));
            // Ends the process with exit code 0 right after the shutdown is queued.
            System.Environment.Exit(0);
            return;
        }

        internal void ShowCustomError(string sErrorMsg)
        {
            // Same sequence as ShowError, but with a message supplied by the caller.
            MessageBox.Show(sErrorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Application.Current.Shutdown();
            }));
            System.Environment.Exit(0);
            return;
        }


        //When each link is loaded, re-position it so it stacks nicely.
        private void IL_Loaded(object sender, RoutedEventArgs e)
        {
            // Init attaches this handler only to FOD_ImageLink instances, so the cast matches
            // every sender it registers.
            FOD_ImageLink imageLink = sender as FOD_ImageLink;
            imageLink.Margin = new Thickness(StateService.LinksStartXOffset, 50, 0, 0); //Vertical is irrelevant since the height will not be high enough to reach it.
            imageLink.Visibility = System.Windows.Visibility.Visible;
            // The offset moves forward by the link's rendered width plus 15 padding; for example,
            // a start of 20 with links 100 and 80 wide places them at 20 and 135, leaving the
            // offset at 230.
            StateService.LinksStartXOffset += (int)imageLink.ActualWidth; //Add width to offset
            StateService.LinksStartXOffset += 15; //Add padding
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Pause/Cancel
        /// </summary>
        #region "Pause"
        //Open Prompt
        private void OpenPromptPause()
        {
            //Disable UI
            UIDisabled = true;

            //Blur BG
            OverlayBlurBG.Radius = 9;

            //Show Prompt
            PausePromptGrid.Visibility = System.Windows.Visibility.Visible;
        }

        //Closed
        internal void ClosePausePrompt()
        {
            //Unblur BG
            OverlayBlurBG.Radius = 0;

            //Enable UI
            UIDisabled = false;

            //Collapse PromptGrid
            PausePromptGrid.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region Window Interactions

        //Drag window
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, and the empty catch keeps such a
            // throw from reaching the caller.
            if (e.ChangedButton == MouseButton.Left)
                try
                {
                    DragMove();
                }
                catch { }
        }

        //Set mouse to hand
        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Cursor changes are skipped while a prompt is open, so the cursor stays as it was
            // under the overlay.
            if (UIDisabled == true)
                return;
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        //Set mouse to arrow
        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (UIDisabled == true)
                return;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //Close
        private void Close(object sender, MouseButtonEventArgs e)
        {
            if (UIDisabled == true)
                return;


            // During a download, closing asks through the pause prompt instead of exiting right
            // away.
            if (Downloading == true)
            {
                OpenPromptPause();
                return;
            }

            //Exit
            CleanupAndExit();
        }
        //Minimize
        private void Minimize(object sender, MouseButtonEventArgs e)
        {
            if (UIDisabled == true)
                return;
            // Ignored while a prompt is open, like the other window buttons.
            WindowState = System.Windows.WindowState.Minimized;
        }

        #endregion
        private void Exit()
        {
            //Hide window before exit when tracking is enabled
            if (StateService.TrackingEnabled == true)
            {
                // Any failure to hide is ignored, so the exit still goes ahead.
                try
                {
                    this.Hide();
                }
                catch (Exception)
                {
                }
                // Blocks the calling thread for 3000 ms before the process ends; when this runs
                // from a click handler, that thread is the UI thread.
                System.Threading.Thread.Sleep(3000);
            }
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Application.Current.Shutdown();
            }));
            // Ends the process right after the shutdown is queued, with exit code 0.
            System.Environment.Exit(0);
            return;
        }
        internal void OnAllDownloadsComplete()
        {
            // Both flags are set on the calling thread at once, so a close after this point exits
            // instead of offering to pause.
            DownloadComplete = true; //Set this first
            Downloading = false;
            // Both queued blocks run on the window's thread, because Init created these controls
            // there, and they run in the order they were queued.
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                ProgressControl.DownloadComplete();

                //Disable stop/pause buttons
                PauseButton.Opacity = 0.4;
                // With Disabled set, FOD_Button_MouseDown returns early, so the pause prompt can
                // no longer be opened once downloading has ended.
                PauseButton.Disabled = true;
            }));
            Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                ProgressControl.Visibility = System.Windows.Visibility.Collapsed;
                // The extraction control takes over the progress control's place, which is why
                // Init gives both the same layout.
                ExtractProgressControl.Visibility = System.Windows.Visibility.Visible;
            }));

        }

        private void StartInstall()
        {
        }

        private void StartRARInstaller()
        {

        }
        private void RARExtractor_OnPercentChange(int Percent)
        {
            // The extractor's percent updates are passed to the UI thread before they touch the
            // control.
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                ExtractProgressControl.SetPercent(Percent);
            }));
        }
        private void RARExtractor_OnFileProcessing(int FileCount, string FileName)
        {
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                ExtractProgressControl.SetExtractFile(FileCount, FileName);
            }));
        }
        private void RARExtractor_OnGetFileCount(int FileCount)
        {
            // Unlike the other extractor callbacks, this one updates the control directly, so it
            // has to be raised on the UI thread.
            ExtractProgressControl.SetExtractFileCount(FileCount);
        }
        private void RARExtractor_OnComplete()
        {
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                ExtractProgressControl.ExtractComplete();
            }));
            // The desktop shortcut is created after the final progress update is queued and before
            // the process is ended.
            UtilService.CreateDesktopShortcut();
            CleanupAndExit();
        }
        private void StartExecutableInstaller()
        {
            // Exits as soon as it is called, through the same cleanup as every other exit path.
            CleanupAndExit();
        }

        #region Close Cleanup

        //Close setup before exit
        private void CleanupAndExit()
        {
            if (StateService.TrackingEnabled == true)
            {
                // Tracking is told that the session has closed only when tracking is enabled, and
                // always before the process ends.
                TrackingService.SessionEnd(); //Session tracking - Closed
            }
            // The shutdown is only queued; Exit then ends the process itself, after hiding the
            // window and waiting if tracking is on.
            ProgressControl.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                Application.Current.Shutdown();
            }));

            Exit();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window by any means also ends the tracking session and the process.
            CleanupAndExit();
        }

        private void FOD_Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Unlike the window buttons, this handler checks only the pause button's Disabled flag
            // and not UIDisabled.
            if (PauseButton.Disabled == true)
                return;
            
            OpenPromptPause();
        }

        private void ResumeButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #endregion

        private void Window_Closed(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }


        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void bNext_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
