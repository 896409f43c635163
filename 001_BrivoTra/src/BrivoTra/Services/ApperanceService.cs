/*
 * Applies layout and colors from StateService records to the controls of MainWindow, and fills its
 * link menu with image links. InitDownloaderApperance sets the background image and version text,
 * then calls one private setter per section. Each setter copies margin, size, background color,
 * opacity and font color from its record onto the matching container and its text elements,
 * turning color strings into brushes with a BrushConverter. Most setters do nothing when their
 * record is null, and the progress, button and pause prompt setters also skip any margin, width or
 * height left at zero. SetDownloaderNavigationLinks runs separately and adds one hidden image link
 * per configured link.
 */
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Controls;
using System.Windows;
using System.Windows.Media;

namespace BrivoTra.Services
{
    class ApperanceService
    {

        /// <summary>
        /// Copies the path selector record onto its container and texts. WhereText is made Hidden
        /// rather than Collapsed when turned off, so it keeps its space in the layout. The install
        /// path box is refilled with PathSelectorServive's default path each time this runs.
        /// </summary>
        private static void _setPathSelectorApperance(MainWindow mainWindow)
        {
            if (StateService.PathSelectorInfo != null)
            {
                // BrushConverter parses color strings such as "#FF336699" or a named color. A
                // string it cannot parse throws, which ends this setter and the rest of
                // InitDownloaderApperance.
                BrushConverter bc = new System.Windows.Media.BrushConverter();
                mainWindow.PathSelectorInfo_Container.Margin = StateService.PathSelectorInfo.Margin;
                mainWindow.PathSelectorInfo_Container.Width = StateService.PathSelectorInfo.Width;
                mainWindow.PathSelectorInfo_Container.Height = StateService.PathSelectorInfo.Height;
                mainWindow.PathSelectorInfo_Container.Background = (Brush)bc.ConvertFromString(StateService.PathSelectorInfo.BackColor);
                // Opacity on a container also fades its children, so BackOpacity dims the text as
                // well as the background.
                mainWindow.PathSelectorInfo_Container.Opacity = StateService.PathSelectorInfo.BackOpacity;
                mainWindow.WhereText.Foreground = (Brush)bc.ConvertFromString(StateService.PathSelectorInfo.FontColor);
                mainWindow.WhereText.Visibility = (StateService.PathSelectorInfo.showWhereText) ? Visibility.Visible : Visibility.Hidden;
                mainWindow.InstallPath.Text = PathSelectorServive.GetDefaultPath();
                mainWindow.ChangeText.Foreground = (Brush)bc.ConvertFromString(StateService.PathSelectorInfo.FontColor);

            }
        }
        /// <summary>
        /// Same pattern for the system information panel; the three info texts share one font
        /// color.
        /// </summary>
        private static void _setSystemInformationApperance(MainWindow mainWindow)
        {
            if (StateService.SystemInformation != null)
            {
                BrushConverter bc = new System.Windows.Media.BrushConverter();
                mainWindow.SystemInformation_Container.Margin = StateService.SystemInformation.Margin;
                mainWindow.SystemInformation_Container.Width = StateService.SystemInformation.Width;
                mainWindow.SystemInformation_Container.Height = StateService.SystemInformation.Height;
                mainWindow.SystemInformation_Container.Background = (Brush)bc.ConvertFromString(StateService.SystemInformation.BackColor);
                mainWindow.SystemInformation_Container.Opacity = StateService.SystemInformation.BackOpacity;
                mainWindow.InfoText_NetFramework.Foreground = (Brush)bc.ConvertFromString(StateService.SystemInformation.FontColor);
                mainWindow.InfoText_RequiredDisc.Foreground = (Brush)bc.ConvertFromString(StateService.SystemInformation.FontColor);
                mainWindow.InfoText_FreeDisc.Foreground = (Brush)bc.ConvertFromString(StateService.SystemInformation.FontColor);
            }
        }

        /// <summary>
        /// Unlike the other setters, this one reads ImageSliderInfo without a null check, so that
        /// record must be set before InitDownloaderApperance runs.
        /// </summary>
        private static void _setImageSliderApperance(MainWindow mainWindow)
        {
            mainWindow.ImageSlider_Container.Margin = StateService.ImageSliderInfo.Margin;
            mainWindow.ImageSlider_Container.Width = StateService.ImageSliderInfo.Width;
            mainWindow.ImageSlider_Container.Height = StateService.ImageSliderInfo.Height;
            // The slider is sized and then collapsed, so it takes no space in the layout until
            // other code makes it visible.
            mainWindow.ImageSlider_Container.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Besides colors, this sets the checkboxes' starting states from the StateService shortcut
        /// flags.
        /// </summary>
        private static void _setGameSetupApperance(MainWindow mainWindow)
        {
            if(StateService.GameSetupGridInfo != null)
            {
                BrushConverter bc = new System.Windows.Media.BrushConverter();
                mainWindow.GameSetup_Container.Margin = StateService.GameSetupGridInfo.Margin;
                mainWindow.GameSetup_Container.Width = StateService.GameSetupGridInfo.Width;
                mainWindow.GameSetup_Container.Height = StateService.GameSetupGridInfo.Height;
                mainWindow.GameSetup_Container.Background = (Brush)bc.ConvertFromString(StateService.GameSetupGridInfo.BackColor);
                mainWindow.GameSetup_Container.Opacity = StateService.GameSetupGridInfo.BackOpacity;
                mainWindow.Text_CreateDesktopIcon.Foreground = (Brush)bc.ConvertFromString(StateService.GameSetupGridInfo.FontColor);
                mainWindow.CreateDesktopIcon.IsChecked = StateService.CreateDesktopShortcut;
                mainWindow.Text_CreateStartMenuIcon.Foreground = (Brush)bc.ConvertFromString(StateService.GameSetupGridInfo.FontColor);
                mainWindow.CreateStartMenuIcon.IsChecked = StateService.CreateStartMenuShortcut;
                mainWindow.Text_LaunchGameAfterInstall.Foreground = (Brush)bc.ConvertFromString(StateService.GameSetupGridInfo.FontColor);
                mainWindow.LaunchGameAfterInstall.IsChecked = StateService.CreateStartMenuShortcut;
            }
        }
        /// <summary>
        /// Only the link menu's margin comes from the record; its children are added by
        /// SetDownloaderNavigationLinks.
        /// </summary>
        private static void _setLinkMenuApperance(MainWindow mainWindow)
        {
            if (StateService.LinkMenu != null)
            {
                
                mainWindow.LinkMenu.Margin = StateService.LinkMenu.Margin;
                
            }
        }
        /// <summary>
        /// A zero margin, width or height in the record means "not set" and keeps the XAML value,
        /// while colors and opacity are always applied. One record styles both ProgressControl and
        /// ExtractProgressControl, so both bars share size and colors.
        /// </summary>
        private static void _setProgressBarApperance(MainWindow mainWindow)
        {
            if (StateService.ProgressGridInfo != null)
            {
                BrushConverter bc = new System.Windows.Media.BrushConverter();
                // Thickness compares all four sides by value, so a margin such as 10,0,0,0 counts
                // as set. Any custom margin resets BottomGrid to no margin and a height of 145,
                // the same values the abort and next setters use, so the result does not depend on
                // which of them runs.
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    mainWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    mainWindow.BottomGrid.Height = 145;
                }
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.ProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                if (StateService.ProgressGridInfo.Width != 0) mainWindow.ProgressControl.Width = StateService.ProgressGridInfo.Width;
                if (StateService.ProgressGridInfo.Height != 0) mainWindow.ProgressControl.Height = StateService.ProgressGridInfo.Height;
                // FindName looks up elements named inside the user control. Each name used here
                // must exist there with the cast type, or the cast or the assignment that follows
                // fails.
                var bar = (System.Windows.Controls.Grid)mainWindow.ProgressControl.FindName("ProgressBar_Container");
                bar.Background = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.BackColor);
                bar.Opacity = StateService.ProgressGridInfo.BackOpacity;
                var progressText = (System.Windows.Controls.TextBlock)mainWindow.ProgressControl.FindName("ProgressText");
                progressText.Foreground = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.FontColor);
                var extractText = (System.Windows.Controls.TextBlock)mainWindow.ProgressControl.FindName("ExtractText");
                extractText.Foreground = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.FontColor);
                var percentText = (System.Windows.Controls.TextBlock)mainWindow.ProgressControl.FindName("PercentText");
                percentText.Foreground = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.FontColor);
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.ExtractProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                if (StateService.ProgressGridInfo.Width != 0) mainWindow.ExtractProgressControl.Width = StateService.ProgressGridInfo.Width;
                if (StateService.ProgressGridInfo.Height != 0) mainWindow.ExtractProgressControl.Height = StateService.ProgressGridInfo.Height;
                var extractbar = (System.Windows.Controls.Grid)mainWindow.ExtractProgressControl.FindName("ExtractBar_Container");
                extractbar.Background = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.BackColor);
                extractbar.Opacity = StateService.ProgressGridInfo.BackOpacity;
                // ExtractProgressControl has its own ExtractText and PercentText, separate from
                // the elements of the same names in ProgressControl.
                var extract_extractText = (System.Windows.Controls.TextBlock)mainWindow.ExtractProgressControl.FindName("ExtractText");
                extract_extractText.Foreground = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.FontColor);
                var extract_percentText = (System.Windows.Controls.TextBlock)mainWindow.ExtractProgressControl.FindName("PercentText");
                extract_percentText.Foreground = (Brush)bc.ConvertFromString(StateService.ProgressGridInfo.FontColor);
            }
        }
        /// <summary>
        /// The abort button gets only position and size, no colors; zero values keep the XAML
        /// layout.
        /// </summary>
        private static void _setAbortButtonApperance(MainWindow mainWindow)
        {
            if (StateService.AbortButtonInfo != null)
            {
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    mainWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    mainWindow.BottomGrid.Height = 145;
                }
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.bAbort.Margin = StateService.AbortButtonInfo.Margin;
                if (StateService.AbortButtonInfo.Width != 0) mainWindow.bAbort.Width = StateService.AbortButtonInfo.Width;
                if (StateService.AbortButtonInfo.Height != 0) mainWindow.bAbort.Height = StateService.AbortButtonInfo.Height;
            }
        }
        /// <summary>
        /// Same rules as the abort button, applied to the next button.
        /// </summary>
        private static void _setNextButtonApperance(MainWindow mainWindow)
        {
            if (StateService.NextButtonInfo != null)
            {
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    mainWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    mainWindow.BottomGrid.Height = 145;
                }
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.bNext.Margin = StateService.NextButtonInfo.Margin;
                if (StateService.NextButtonInfo.Width != 0) mainWindow.bNext.Width = StateService.NextButtonInfo.Width;
                if (StateService.NextButtonInfo.Height != 0) mainWindow.bNext.Height = StateService.NextButtonInfo.Height;
            }
        }

        /// <summary>
        /// Pause, resume and the pause prompt follow the zero-means-unset rule, but unlike the
        /// abort and next buttons they leave BottomGrid as it is.
        /// </summary>
        private static void _setPauseButtonApperance(MainWindow mainWindow)
        {
            if (StateService.PauseButtonInfo != null)
            {
                if (StateService.PauseButtonInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.PauseButton.Margin = StateService.PauseButtonInfo.Margin;
                if (StateService.PauseButtonInfo.Width != 0) mainWindow.PauseButton.Width = StateService.PauseButtonInfo.Width;
                if (StateService.PauseButtonInfo.Height != 0) mainWindow.PauseButton.Height = StateService.PauseButtonInfo.Height;
            }
        }
        private static void _setResumeButtonApperance(MainWindow mainWindow)
        {
            if (StateService.ResumeButtonInfo != null)
            {
                if (StateService.ResumeButtonInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.ResumeButton.Margin = StateService.ResumeButtonInfo.Margin;
                if (StateService.ResumeButtonInfo.Width != 0) mainWindow.ResumeButton.Width = StateService.ResumeButtonInfo.Width;
                if (StateService.ResumeButtonInfo.Height != 0) mainWindow.ResumeButton.Height = StateService.ResumeButtonInfo.Height;
            }
        }
        private static void _setPausePromptApperance(MainWindow mainWindow)
        {
            if (StateService.PausePromptGridInfo != null)
            {
                if (StateService.PausePromptGridInfo.Margin != new Thickness(0, 0, 0, 0)) mainWindow.PausePromptGrid.Margin = StateService.PausePromptGridInfo.Margin;
                if (StateService.PausePromptGridInfo.Width != 0) mainWindow.PausePromptGrid.Width = StateService.PausePromptGridInfo.Width;
                if (StateService.PausePromptGridInfo.Height != 0) mainWindow.PausePromptGrid.Height = StateService.PausePromptGridInfo.Height;
            }
        }
        /// <summary>
        /// Styles the branding panel and the version text's color in the same way as the other
        /// panels.
        /// </summary>
        private static void _setBrandingAndVersionApperance(MainWindow mainWindow)
        {
            if (StateService.BrangindAndVersionInfo != null)
            {
                BrushConverter bc = new System.Windows.Media.BrushConverter();
                mainWindow.BrangindAndVersion_Container.Margin = StateService.BrangindAndVersionInfo.Margin;
                mainWindow.BrangindAndVersion_Container.Width = StateService.BrangindAndVersionInfo.Width;
                mainWindow.BrangindAndVersion_Container.Height = StateService.BrangindAndVersionInfo.Height;
                mainWindow.BrangindAndVersion_Container.Background = (Brush)bc.ConvertFromString(StateService.BrangindAndVersionInfo.BackColor);
                mainWindow.BrangindAndVersion_Container.Opacity = StateService.BrangindAndVersionInfo.BackOpacity;
                mainWindow.InfoText_DownloaderVersion.Foreground = (Brush)bc.ConvertFromString(StateService.BrangindAndVersionInfo.FontColor);
            }
        }

        /// <summary>
        /// Sets the background and version text, then styles each section. Branding is not
        /// styled: its fallback is 0 by 0, which would hide the version text.
        /// </summary>
        public static void InitDownloaderApperance(MainWindow mainWindow)
        {
            
            // Must run after ResourceService and StateService are loaded, since every step below
            // reads them. A setter whose record is null leaves its section as the XAML lays it
            // out.
            mainWindow.BackgroundImage.Source = ResourceService.MW_BackgroundImage;
            mainWindow.InfoText_DownloaderVersion.Text = MainWindow.DownloaderVersion;

            // Apart from BottomGrid, which several setters set to the same values, each setter
            // touches its own controls. When none of them throws, their order can change without
            // changing the result.
            _setPathSelectorApperance(mainWindow);
            _setSystemInformationApperance(mainWindow);
            _setGameSetupApperance(mainWindow);
            _setImageSliderApperance(mainWindow);
            _setProgressBarApperance(mainWindow);
            _setAbortButtonApperance(mainWindow);
            _setNextButtonApperance(mainWindow);
            _setPauseButtonApperance(mainWindow);
            _setResumeButtonApperance(mainWindow);
            _setPausePromptApperance(mainWindow);
            _setLinkMenuApperance(mainWindow);
        }

        /// <summary>
        /// Builds one FOD_ImageLink per entry of ResourceService.GetLinkList and adds it to
        /// LinkMenu, hidden and anchored top-left. LinkMenu is not cleared first, so a second call
        /// adds a second set of links.
        /// </summary>
        public static void SetDownloaderNavigationLinks(MainWindow mainWindow)
        {
            foreach (XO_Link link in ResourceService.GetLinkList())
            {
                FOD_ImageLink fodLink = new FOD_ImageLink(link);
                fodLink.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                fodLink.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Measuring with unlimited space fills in DesiredSize with the link's natural size
                // before it joins the layout, so later code can read it.
                fodLink.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                fodLink.Visibility = System.Windows.Visibility.Hidden;
                // IL_Loaded is attached before the link is added, so it fires when WPF loads the
                // element into the window.
                fodLink.Loaded += new RoutedEventHandler(mainWindow.IL_Loaded);
                mainWindow.LinkMenu.Children.Add(fodLink);
            }
        }
    }
}
