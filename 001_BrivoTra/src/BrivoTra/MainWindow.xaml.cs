/*
 * Code-behind for the installer's main window: it collects an install folder and three option
 * flags, downloads on a background thread, then runs shortcuts, uninstaller entries, prerequisites
 * and an optional game launch before ending the process. The constructor does nothing, so Init
 * must be called before any named element is touched. Choices go into StateService, which the
 * download and finishing steps read later. Progress, error and extract methods update the UI only
 * through Dispatcher.BeginInvoke, so the download thread can call them. UIDisabled, Downloading
 * and DownloadComplete decide how Close, Pause and the prompts behave.
 */
using BrivoTra.Controls;
using BrivoTra.Properties;
using BrivoTra.Services;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

namespace BrivoTra
{
    public partial class MainWindow : Window
    {
        public static string DownloaderVersion = "v1.1.2";

        /// <summary>
        /// True while the pause or error prompt is shown; Close, Minimize, the image cursor
        /// handlers and StartDownloadProcess do nothing while it is set.
        /// </summary>
        internal bool UIDisabled = false;

        /// <summary>
        /// Set by OnAllDownloadsComplete; once true, PauseDownload returns at once.
        /// </summary>
        internal bool DownloadComplete = false;

        /// <summary>
        /// Set when a download starts and cleared on completion; Close opens the pause prompt
        /// instead of exiting while it is true.
        /// </summary>
        internal bool Downloading = false;

        /// <summary>
        /// Null until the first start; StartDownloadProcess aborts and replaces it on a restart.
        /// </summary>
        private Thread tDownloadThread;

        /// <summary>
        /// Empty on purpose: InitializeComponent runs in Init, so the named elements exist only
        /// after Init is called.
        /// </summary>
        public MainWindow()
        {
        }

        /// <summary>
        /// InitializeComponent must come first because every later call writes to named elements.
        /// Localization sets the three info labels to bare captions, and the _set methods then
        /// overwrite them with caption plus value, so they must run after it. Free space is
        /// measured for whatever InstallPath holds at this point.
        /// </summary>
        public void Init()
        {
            this.InitializeComponent();
            ApperanceService.InitDownloaderApperance(this);
            ApperanceService.SetDownloaderNavigationLinks(this);
            LocalizationService.InitLocalization(this);
            this._setDotNetVersion();
            this._setNeedDiscSpace();
            this._setFreeDiscSpace();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (StateService.CanResume)
            {
                // The resume shortcut names the folder the interrupted download used.
                if (!string.IsNullOrEmpty(StateService.LocalInstallPath))
                {
                    this.InstallPath.Text = StateService.LocalInstallPath;
                }
                // A saved resumable state skips path selection and resumes the download at once,
                // without user input.
                this.StartDownloadProcess(true);
            }
            else if (StateService.ShowGameRequiresAdmin)
            {
                System.Windows.MessageBox.Show(ResourceService.GetString("GameRequiresAdmin"), "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Integer division by 1024 three times truncates to whole GiB: 5,000,000,000 bytes gives 4
        /// GB (4.66 rounded down). Under 1 GiB shows 0 GB.
        /// </summary>
        private void _setFreeDiscSpace()
        {
            ulong freeSpaceOfPathInBytes = UtilService.GetFreeSpaceOfPathInBytes(this.InstallPath.Text);
            this.InfoText_FreeDisc.Text = ResourceService.GetString("FreeDiscSpace") + ": " + (freeSpaceOfPathInBytes / 1024UL / 1024UL / 1024UL).ToString() + " GB";
        }

        private void _setNeedDiscSpace()
        {
            // Uses the same truncating GiB conversion as the free-space label, so a need under 1
            // GiB reads as 0 GB.
            ulong neededSpaceInBytes = UtilService.CalculateNeededSpace();
            this.InfoText_RequiredDisc.Text = ResourceService.GetString("RequiredDiscSpace") + ": " + (neededSpaceInBytes / 1024UL / 1024UL / 1024UL).ToString() + " GB";
        }

        private void _setDotNetVersion()
        {
            string dotNetVersion = UtilService.GetDotNetVersion();
            this.InfoText_NetFramework.Text = ResourceService.GetString("NetFramework") + ": " + dotNetVersion;
        }

        private void ChangeText_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        private void ChangeText_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// The dialog result is ignored; a cancel leaves SelectedPath empty and ends in the "no
        /// path" error. The chosen path is written to InstallPath before validation, so a rejected
        /// path stays in the box, and StartDownloadProcess validates it again.
        /// </summary>
        private void ChangeText_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            folderDialog.Description = ResourceService.GetString("WhereToInstall");
            folderDialog.ShowDialog();
            this.InstallPath.Text = folderDialog.SelectedPath;
            if (folderDialog.SelectedPath == "" || this.InstallPath.Text == "" || this.InstallPath.Text == null)
            {
                this.showError_PathSelector(ResourceService.GetString("NoInstallPathSelected"));
                return;
            }
            // Free space is refreshed before validation, so it is shown even for a path that is
            // then rejected.
            this._setFreeDiscSpace();
            if (!PathSelectorServive.ValidatePath(this.InstallPath.Text))
            {
                this.showError_PathSelector(ResourceService.GetString("CantInstallToThisPath"));
                return;
            }
            // Null clears the message and restores the black border.
            this.showError_PathSelector(null);
        }

        /// <summary>
        /// Shared by the three option boxes: matches the sender's XAML Name to a StateService flag,
        /// and an unknown name changes nothing. uncheckCheckBox mirrors it with false.
        /// </summary>
        private void checkCheckBox(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox checkBox = (System.Windows.Controls.CheckBox)sender;
            if (checkBox.Name == "CreateDesktopIcon")
            {
                StateService.CreateDesktopShortcut = true;
                return;
            }
            if (checkBox.Name == "CreateStartMenuIcon")
            {
                StateService.CreateStartMenuShortcut = true;
                return;
            }
            if (checkBox.Name == "LaunchGameAfterInstall")
            {
                StateService.LaunchGameAfterInstall = true;
            }
        }

        private void uncheckCheckBox(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox checkBox = (System.Windows.Controls.CheckBox)sender;
            if (checkBox.Name == "CreateDesktopIcon")
            {
                StateService.CreateDesktopShortcut = false;
                return;
            }
            if (checkBox.Name == "CreateStartMenuIcon")
            {
                StateService.CreateStartMenuShortcut = false;
                return;
            }
            if (checkBox.Name == "LaunchGameAfterInstall")
            {
                StateService.LaunchGameAfterInstall = false;
            }
        }

        /// <summary>
        /// On a fatal error, a resume shortcut is created and CleanupAndExit ends the process, so
        /// the reset below runs only for non-fatal prompts.
        /// </summary>
        internal void CloseErrorPrompt(bool Fatal)
        {
            if (Fatal)
            {
                UtilService.CreateResumeDesktopShortcut();
                CleanupAndExit();
            }
            this.OverlayBlurBG.Radius = 0.0;
            this.ErrorPromptGrid.Children.Clear();
            this.UIDisabled = false;
            this.ErrorPromptGrid.Visibility = Visibility.Hidden;
        }

        internal void OpenErrorPrompt(string Error, bool Fatal)
        {
            // Queued on the UI thread because OnDownloadError calls this from the download thread.
            // Blur radius 9 and UIDisabled block the window until CloseErrorPrompt.
            base.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                BrivoTra.Controls.FOD_ErrorPrompt UIElement = new BrivoTra.Controls.FOD_ErrorPrompt(Error, Fatal);
                this.ErrorPromptGrid.Children.Add(UIElement);
                this.UIDisabled = true;
                this.OverlayBlurBG.Radius = 9.0;
                this.ErrorPromptGrid.Visibility = Visibility.Visible;
            }));
        }

        internal void OnFileExtractStart(int FileCount)
        {
            this.ExtractProgressControl.SetExtractFileCount(FileCount);
        }

        /// <summary>
        /// Records the stop and then calls CleanupAndExit, so pausing ends the process. The button
        /// swap just before it is the last UI change.
        /// </summary>
        internal void PauseDownload()
        {
            if (this.DownloadComplete)
            {
                return;
            }
            DownloadService.Pause();
            this.ProgressControl.Pause();
            this.PauseButton.Visibility = Visibility.Hidden;
            this.ResumeButton.Visibility = Visibility.Visible;
            if (StateService.TrackingEnabled)
            {
                TrackingService.DownloadStop();
            }
            this.CleanupAndExit();
        }

        /// <summary>
        /// Null or empty clears the error and sets a black border; any other text sets a red one.
        /// </summary>
        internal void showError_PathSelector(string sMsg)
        {
            this.ErrorText.Text = sMsg;
            if (sMsg == null || sMsg.Equals(""))
            {
                this.BoxOutline.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black);
                return;
            }
            this.BoxOutline.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Red);
        }

        /// <summary>
        /// The message box blocks until dismissed. Environment.Exit(0) then ends the process right
        /// after the shutdown is queued.
        /// </summary>
        internal void ShowError()
        {
            System.Windows.MessageBox.Show(ResourceService.GetString("FailedToConnect"), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            base.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                System.Windows.Application.Current.Shutdown();
            }));
            System.Environment.Exit(0);
        }

        /// <summary>
        /// With bExitApp false, only the message is shown and the program keeps running.
        /// </summary>
        internal void ShowCustomError(string sErrorMsg, bool bExitApp = true)
        {
            System.Windows.MessageBox.Show(sErrorMsg, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            if (bExitApp)
            {
                base.Dispatcher.BeginInvoke(new MethodInvoker(delegate
                {
                    System.Windows.Application.Current.Shutdown();
                }));
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Runs in a fixed order: shortcuts as chosen, uninstaller entries only when
        /// InstallAfterExtract is set, then each prerequisite in turn. WaitForExit makes them run
        /// one at a time and blocks the caller until the last one ends. Tracking gets only the file
        /// name and exit code.
        /// </summary>
        internal void OnExtractComplete()
        {
            if (StateService.CreateDesktopShortcut)
            {
                ShortcutService.CreateDesktopShortcut();
            }
            if (StateService.CreateStartMenuShortcut)
            {
                ShortcutService.CreateStartMenuShortcut();
            }
            if (StateService.ClientContainer.InstallAfterExtract)
            {
                UninstallService.CreateUninstallerSystemEntries(this);
            }
            this.ExtractProgressControl.StartPrereq();
            foreach (PreReqs current in StateService.Prerequisites)
            {
                if (StateService.TrackingEnabled)
                {
                    TrackingService.PrereqRunStart(Path.GetFileName(current.GetFilePath));
                }
                // The path is the install folder, a backslash and the item's relative path:
                // "D:\Games" and "redist\setup.exe" give "D:\Games\redist\setup.exe".
                Process process = Process.Start(StateService.LocalInstallPath + "\\" + current.GetFilePath, current.GetFileParams);
                process.WaitForExit();
                if (StateService.TrackingEnabled)
                {
                    TrackingService.PrereqRunEnd(Path.GetFileName(current.GetFilePath), process.ExitCode);
                }
            }
            // The log file is deleted only after every prerequisite has finished.
            if (File.Exists(Tracking.sLogFileName))
            {
                File.Delete(Tracking.sLogFileName);
            }
            this.OnThirdPartyInstallsComplete();
        }

        /// <summary>
        /// Marks the run finished and opens the completion website if one is set. The game starts
        /// only when RunOnComplete is non-empty and the launch box is still ticked, with the
        /// install folder as working directory so relative files resolve. A launch failure is
        /// logged and reported but does not stop the resume shortcut being deleted and the process
        /// exiting.
        /// </summary>
        internal void OnThirdPartyInstallsComplete()
        {
            StateService.Finished = true;
            if (StateService.WebsiteOnComplete != null && StateService.WebsiteOnComplete != "")
            {
                Process.Start(StateService.WebsiteOnComplete);
            }
            if (StateService.RunOnComplete != "" && StateService.LaunchGameAfterInstall)
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        WorkingDirectory = StateService.LocalInstallPath + "\\",
                        FileName = StateService.LocalInstallPath + "\\" + StateService.RunOnComplete
                    };
                    Process.Start(startInfo);
                }
                catch (System.Exception ex)
                {
                    Tracking.writeErrorLog(ex.Message);
                    Tracking.writeErrorLog(ex.Source);
                    Tracking.writeErrorLog(ex.StackTrace);
                    TrackingService.Exception(ex, "thirdparty", "medium", "");
                }
            }
            ShortcutService.DeleteResumeDesktopShortcut();
            this.CleanupAndExit();
        }

        /// <summary>
        /// Marshals each extracted file name and percent to the extract control's dispatcher.
        /// </summary>
        internal void OnFileExtracted(string file, int percent)
        {
            this.ExtractProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                this.ExtractProgressControl.SetExtractFile(percent, file);
            }));
        }

        /// <summary>
        /// Lays image links out left to right at y 50. Each link takes the current offset, which
        /// then grows by its width plus 15: a 100-wide link at 0 puts the next one at 115.
        /// Placement follows the order in which Loaded fires.
        /// </summary>
        public void IL_Loaded(object sender, RoutedEventArgs e)
        {
            BrivoTra.Controls.FOD_ImageLink imageLink = sender as BrivoTra.Controls.FOD_ImageLink;
            imageLink.Margin = new Thickness(StateService.LinksStartXOffset, 50.0, 0.0, 0.0);
            imageLink.Visibility = Visibility.Visible;
            StateService.LinksStartXOffset += (int)imageLink.ActualWidth + 15;
        }

        /// <summary>
        /// Uses the same blur and UIDisabled lock as the error prompt; ClosePausePrompt undoes all
        /// three.
        /// </summary>
        private void OpenPromptPause()
        {
            this.UIDisabled = true;
            this.OverlayBlurBG.Radius = 9.0;
            this.PausePromptGrid.Visibility = Visibility.Visible;
        }

        internal void ClosePausePrompt()
        {
            this.UIDisabled = false;
            this.OverlayBlurBG.Radius = 0.0;
            this.PausePromptGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// DragMove can throw when the left button is no longer down; any exception is swallowed so
        /// a click never raises an error.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                try
                {
                    base.DragMove();
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// The hand cursor is suppressed while a prompt has disabled the UI.
        /// </summary>
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.UIDisabled)
            {
                this.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.UIDisabled)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// During a download, the close button asks through the pause prompt; otherwise it exits at
        /// once.
        /// </summary>
        private void Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.UIDisabled)
            {
                if (this.Downloading)
                {
                    this.OpenPromptPause();
                }
                else
                {
                    this.CleanupAndExit();
                }
            }
        }

        private void Minimize(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.UIDisabled)
            {
                base.WindowState = System.Windows.WindowState.Minimized;
            }
        }

        /// <summary>
        /// An invalid path returns silently, with no error shown here. The install path is stored
        /// and the resume shortcut created before the thread starts. If a thread already exists, it
        /// is aborted (exceptions ignored), cleared, and the method calls itself once; the second
        /// call sees null and starts fresh.
        /// </summary>
        private void StartDownloadProcess(bool FromResume = false)
        {
            if (!this.UIDisabled)
            {
                if (this.tDownloadThread == null)
                {
                    if (!PathSelectorServive.ValidatePath(this.InstallPath.Text))
                    {
                        return;
                    }
                    this.Downloading = true;
                    StateService.LocalInstallPath = this.InstallPath.Text;
                    UtilService.CreateResumeDesktopShortcut();
                    this.PathSelectorInfo_Container.Visibility = Visibility.Hidden;
                    this.SystemInformation_Container.Visibility = Visibility.Hidden;
                    this.GameSetup_Container.Visibility = Visibility.Hidden;
                    this.StartupGrid.Visibility = Visibility.Hidden;
                    this.ImageSlider_Container.Visibility = Visibility.Visible;
                    this.ImageSlider.Start();
                    this.ProgressGrid.Visibility = Visibility.Visible;
                    this.tDownloadThread = new Thread(delegate () { this.InitDownloadService(FromResume); });
                    this.tDownloadThread.Start();
                }
                else
                {
                    try
                    {
                        this.tDownloadThread.Abort();
                    }
                    catch
                    {
                    }
                    this.tDownloadThread = null;
                    this.StartDownloadProcess(FromResume);
                }
            }
        }

        /// <summary>
        /// Runs on tDownloadThread: DownloadService.Init with the resume flag, then Start.
        /// </summary>
        private void InitDownloadService(bool FromResume = false)
        {
            DownloadService.Init(FromResume);
            DownloadService.Start();
        }

        /// <summary>
        /// Marshals percent, remaining time and speed to the progress control's dispatcher.
        /// </summary>
        internal void OnDownloadProgress(int Percent, TimeSpan Timespan, double Speed)
        {
            this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                this.ProgressControl.SetPercent(Percent);
                this.ProgressControl.SetStats(Timespan, Speed);
            }));
        }

        /// <summary>
        /// Fatal errors open the blocking prompt. Non-fatal ones show in the progress control for
        /// 3000 ms and are then cleared, and the Sleep blocks the calling thread for that time.
        /// </summary>
        internal void OnDownloadError(string Error, bool Fatal)
        {
            if (Fatal)
            {
                this.OpenErrorPrompt(Error, Fatal);
            }
            else
            {
                this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
                {
                    this.ProgressControl.SetError(Error);
                }));
                Thread.Sleep(3000);
                this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
                {
                    this.ProgressControl.SetError("");
                }));
            }
        }

        /// <summary>
        /// With tracking on, the window is hidden and the thread waits 3 seconds before ending. A
        /// shutdown is queued, then Environment.Exit(0) ends the process.
        /// </summary>
        private void Exit()
        {
            if (StateService.TrackingEnabled)
            {
                try
                {
                    base.Hide();
                }
                catch (Exception)
                {
                }
                Thread.Sleep(3000);
            }
            this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                System.Windows.Application.Current.Shutdown();
            }));
            System.Environment.Exit(0);
        }

        /// <summary>
        /// The flags are set at once on the caller's thread, so Close now exits directly and
        /// PauseDownload does nothing. The pause button is dimmed to 0.4 and marked Disabled so it
        /// no longer opens the prompt. The progress view is then swapped for the extract view.
        /// </summary>
        internal void OnAllDownloadsComplete()
        {
            this.DownloadComplete = true;
            this.Downloading = false;
            this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                this.ProgressControl.DownloadComplete();
                this.PauseButton.Opacity = 0.4;
                this.PauseButton.Disabled = true;
            }));
            base.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                this.ProgressControl.Visibility = Visibility.Hidden;
                this.ExtractProgressControl.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Only exits; nothing else is started here.
        /// </summary>
        private void StartExecutableInstaller()
        {
            this.CleanupAndExit();
        }

        /// <summary>
        /// Ends the tracking session before shutdown is queued, then Exit ends the process.
        /// </summary>
        private void CleanupAndExit()
        {
            if (StateService.TrackingEnabled)
            {
                TrackingService.SessionEnd();
            }
            this.ProgressControl.Dispatcher.BeginInvoke(new MethodInvoker(delegate
            {
                System.Windows.Application.Current.Shutdown();
            }));
            this.Exit();
        }

        /// <summary>
        /// Closing the window also takes the cleanup-and-exit path.
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            this.CleanupAndExit();
        }

        /// <summary>
        /// Opens the pause prompt only while the pause button is enabled.
        /// </summary>
        private void FOD_Button_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!this.PauseButton.Disabled)
            {
                this.OpenPromptPause();
            }
        }

        /// <summary>
        /// Resumes the progress display and restarts through StartDownloadProcess(true), which
        /// aborts any existing thread first. The button swap happens even if the UI is disabled and
        /// no restart occurs.
        /// </summary>
        private void ResumeButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.ProgressControl.Resume();
            this.StartDownloadProcess(true);
            this.PauseButton.Visibility = Visibility.Visible;
            this.ResumeButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Has no body, so the cancel flag is left unchanged and closing goes ahead.
        /// </summary>
        private void Window_Closed(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// A fresh start, not a resume.
        /// </summary>
        private void bNext_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.StartDownloadProcess(false);
        }

        private void Button_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
