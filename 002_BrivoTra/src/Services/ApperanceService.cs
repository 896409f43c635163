/*
 * Styles an UninstallWindow from layout settings held on StateService and fills its top link menu.
 * InitDownloaderApperance sets the background image and version text, then calls private setters
 * for the dialog text, progress bars, abort and next buttons, link menu and screenshot checkbox.
 * Each setter does nothing when its StateService entry is null, and it turns colour strings into
 * brushes with a BrushConverter. The progress and button setters treat a zero margin, width or
 * height as "keep the XAML value". SetDownloaderNavigationLinks adds one hidden image link per
 * ResourceService link and wires it to the window's IL_Loaded handler.
 */
using BrivoTra.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Classes;


namespace BrivoTra.Services
{
    class ApperanceService
    {
        /// <summary>
        /// BackColor and FontColor must be strings BrushConverter accepts, such as "White" or
        /// "#FF000000". An unrecognised string makes ConvertFromString throw, and the exception
        /// leaves this method.
        /// </summary>
        private static void _setDialogUninstallApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.DialogUninstall != null)
            {
                var convertFromString = new System.Windows.Media.BrushConverter();

                uninstallWindow.DialogUninstall.Text.Background = (Brush)convertFromString.ConvertFromString(StateService.DialogUninstall.BackColor);
                uninstallWindow.DialogUninstall.Text.Opacity = StateService.DialogUninstall.BackOpacity;
                uninstallWindow.DialogUninstall.Text.Foreground = (Brush)convertFromString.ConvertFromString(StateService.DialogUninstall.FontColor);
            }
        }

        /// <summary>
        /// Unlike the progress and button setters, this copies Margin, Width and Height with no
        /// zero check. A ControlInfos built with width 0 therefore gives the checkbox a width of 0.
        /// </summary>
        private static void _setGameSetupApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.GameSetupGridInfo != null)
            {
                var convertFromString = new System.Windows.Media.BrushConverter();

                uninstallWindow.ScreenshotCheckbox.Margin = StateService.GameSetupGridInfo.Margin;
                uninstallWindow.ScreenshotCheckbox.Width = StateService.GameSetupGridInfo.Width;
                uninstallWindow.ScreenshotCheckbox.Height = StateService.GameSetupGridInfo.Height;
                uninstallWindow.ScreenshotCheckbox.Background = (Brush)convertFromString.ConvertFromString(StateService.GameSetupGridInfo.BackColor);
                uninstallWindow.ScreenshotCheckbox.Opacity = StateService.GameSetupGridInfo.BackOpacity;

                // The font colour goes to KeepScreenshotsBox, while the geometry and background go
                // to ScreenshotCheckbox.
                uninstallWindow.KeepScreenshotsBox.Foreground = (Brush)convertFromString.ConvertFromString(StateService.GameSetupGridInfo.FontColor);

            }
        }

        /// <summary>
        /// Only the margin comes from the LinkMenu settings; the menu's size and colours stay as
        /// declared in XAML.
        /// </summary>
        private static void _setLinkMenuApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.LinkMenu != null)
            {
                uninstallWindow.LinkMenu.Margin = StateService.LinkMenu.Margin;
            }
        }


        /// <summary>
        /// One ControlInfos drives both ProgressControl and ExtractProgressControl, so the two bars
        /// share position, size and colours.
        /// </summary>
        private static void _setProgressBarApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.ProgressGridInfo != null)
            {
                var convertFromString = new System.Windows.Media.BrushConverter();

                // A non-zero margin clears BottomGrid's margin and fixes its height at 145. The
                // abort and next setters make the same reset, so the result does not depend on
                // which of them runs. For example, Margin (0,0,0,0) leaves BottomGrid untouched,
                // while Margin (10,0,0,0) resets it.
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    uninstallWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    uninstallWindow.BottomGrid.Height = 145;
                }
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) uninstallWindow.ProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                // A value of 0 means "not set". With Width 300 and Height 0, only the width
                // changes.
                if(StateService.ProgressGridInfo.Width != 0) uninstallWindow.ProgressControl.Width = StateService.ProgressGridInfo.Width;
                if(StateService.ProgressGridInfo.Height != 0) uninstallWindow.ProgressControl.Height = StateService.ProgressGridInfo.Height;

                // FindName looks the name up in ProgressControl's name scope. If the name is
                // missing, the cast yields null and the next assignment throws. If the element has
                // another type, the cast itself throws.
                Grid progressBar_Container = (Grid)uninstallWindow.ProgressControl.FindName("ProgressBar_Container");
                progressBar_Container.Background = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.BackColor);
                progressBar_Container.Opacity = StateService.ProgressGridInfo.BackOpacity;

                TextBlock progressText = (TextBlock)uninstallWindow.ProgressControl.FindName("ProgressText");
                progressText.Foreground = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.FontColor);

                TextBlock extractText = (TextBlock)uninstallWindow.ProgressControl.FindName("ExtractText");
                extractText.Foreground = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.FontColor);

                TextBlock percentText = (TextBlock)uninstallWindow.ProgressControl.FindName("PercentText");
                percentText.Foreground = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.FontColor);


                //Now structures of Extract Control
                if (StateService.ProgressGridInfo.Margin != new Thickness(0, 0, 0, 0)) uninstallWindow.ExtractProgressControl.Margin = StateService.ProgressGridInfo.Margin;
                if (StateService.ProgressGridInfo.Width != 0) uninstallWindow.ExtractProgressControl.Width = StateService.ProgressGridInfo.Width;
                if (StateService.ProgressGridInfo.Height != 0) uninstallWindow.ExtractProgressControl.Height = StateService.ProgressGridInfo.Height;

                // The extract control's container has its own name, while its text blocks reuse
                // the names ExtractText and PercentText from ProgressControl.
                Grid extractProgressBar_Container = (Grid)uninstallWindow.ExtractProgressControl.FindName("ExtractBar_Container");
                extractProgressBar_Container.Background = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.BackColor);
                extractProgressBar_Container.Opacity = StateService.ProgressGridInfo.BackOpacity;

                TextBlock extractProgressText = (TextBlock)uninstallWindow.ExtractProgressControl.FindName("ExtractText");
                extractProgressText.Foreground = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.FontColor);

                TextBlock extractpercentText =(TextBlock)uninstallWindow.ExtractProgressControl.FindName("PercentText");
                extractpercentText.Foreground = (Brush)convertFromString.ConvertFromString(StateService.ProgressGridInfo.FontColor);
            }
        }

        /// <summary>
        /// Abort settings are applied to CancelButton, with the same zero-means-unset rule and
        /// BottomGrid reset as the progress setter.
        /// </summary>
        private static void _setAbortButtonApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.AbortButtonInfo != null)
            {
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    uninstallWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    uninstallWindow.BottomGrid.Height = 145;
                }
                if (StateService.AbortButtonInfo.Margin != new Thickness(0, 0, 0, 0)) uninstallWindow.CancelButton.Margin = StateService.AbortButtonInfo.Margin;
                if (StateService.AbortButtonInfo.Width != 0) uninstallWindow.CancelButton.Width = StateService.AbortButtonInfo.Width;
                if (StateService.AbortButtonInfo.Height != 0) uninstallWindow.CancelButton.Height = StateService.AbortButtonInfo.Height;

            }
        }

        /// <summary>
        /// Next settings are applied to OkButton, following the same rules as the abort setter.
        /// </summary>
        private static void _setNextButtonApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.NextButtonInfo != null)
            {
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0))
                {
                    uninstallWindow.BottomGrid.Margin = new Thickness(0, 0, 0, 0);
                    uninstallWindow.BottomGrid.Height = 145;
                }
                if (StateService.NextButtonInfo.Margin != new Thickness(0, 0, 0, 0)) uninstallWindow.OkButton.Margin = StateService.NextButtonInfo.Margin;
                if (StateService.NextButtonInfo.Width != 0) uninstallWindow.OkButton.Width = StateService.NextButtonInfo.Width;
                if (StateService.NextButtonInfo.Height != 0) uninstallWindow.OkButton.Height = StateService.NextButtonInfo.Height;
            }            
        }

        /// <summary>
        /// Sets the container's margin and size with no zero check, the same as the checkbox
        /// setter. The font colour goes to the version text block inside it.
        /// </summary>
        private static void _setBrandingAndVersionApperance(UninstallWindow uninstallWindow)
        {
            if (StateService.BrangindAndVersionInfo != null)
            {
                var convertFromString = new System.Windows.Media.BrushConverter();

                uninstallWindow.BrangindAndVersion_Container.Margin = StateService.BrangindAndVersionInfo.Margin;
                uninstallWindow.BrangindAndVersion_Container.Width = StateService.BrangindAndVersionInfo.Width;
                uninstallWindow.BrangindAndVersion_Container.Height = StateService.BrangindAndVersionInfo.Height;
                uninstallWindow.BrangindAndVersion_Container.Background = (Brush)convertFromString.ConvertFromString(StateService.BrangindAndVersionInfo.BackColor);
                uninstallWindow.BrangindAndVersion_Container.Opacity = StateService.BrangindAndVersionInfo.BackOpacity;

                uninstallWindow.InfoText_DownloaderVersion.Foreground = (Brush)convertFromString.ConvertFromString(StateService.BrangindAndVersionInfo.FontColor);

            }            
        }

        public static void InitDownloaderApperance(UninstallWindow uninstallWindow)
        {
            // ResourceService.Init assigns MW_BackgroundImage through the main window's dispatcher
            // queue. If that queued work has not run yet, Source is set to null.
            uninstallWindow.BackgroundImage.Source = ResourceService.MW_BackgroundImage;
            uninstallWindow.InfoText_DownloaderVersion.Text = UninstallWindow.DownloaderVersion;

            _setDialogUninstallApperance(uninstallWindow);
            _setProgressBarApperance(uninstallWindow);
            _setAbortButtonApperance(uninstallWindow);
            _setNextButtonApperance(uninstallWindow);
            _setLinkMenuApperance(uninstallWindow);
            _setGameSetupApperance(uninstallWindow);

        }

        //Navigation menu on the top
        public static void SetDownloaderNavigationLinks(UninstallWindow uninstallWindow)
        {
            
            //Add Links
            foreach (XO_Link link in ResourceService.GetLinkList())
            {
                // Links come in ResourceService list order, so menu order follows the order in
                // which links were added.
                FOD_ImageLink iL = new FOD_ImageLink(link);
                iL.HorizontalAlignment = HorizontalAlignment.Left;
                iL.VerticalAlignment = VerticalAlignment.Top;
                // Measuring with unlimited space lets the link compute its desired size before it
                // is placed in LinkMenu.
                iL.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                // Hidden, unlike Collapsed, still reserves the link's layout space. The link stays
                // invisible until code such as the Loaded handler changes it.
                iL.Visibility = Visibility.Hidden;
                iL.Loaded += new RoutedEventHandler(uninstallWindow.IL_Loaded);
                // LinkMenu is not cleared first, so calling this method twice adds every link
                // twice.
                uninstallWindow.LinkMenu.Children.Add(iL);
            }
        }


    }
}
