/*
 * A clickable menu entry built from an XO_Link: it shows the link's text, icon and color, plays
 * hover storyboards, and on click opens the link's URL and, when tracking is enabled, reports the
 * click to TrackingService. The mouse handlers do nothing while the main window's UI is disabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BrivoTra.Classes.XMLObjects;
using System.Windows.Media.Effects;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ImageLink.xaml
    /// </summary>
    public partial class FOD_ImageLink : UserControl
    {
        private string URL;
        private Storyboard SB_MouseEnter;
        private Storyboard SB_MouseLeave;

        public FOD_ImageLink(XO_Link link)
        {
            InitializeComponent();
            SB_MouseEnter = this.FindResource("sb_MouseEnter") as Storyboard;
            SB_MouseLeave = this.FindResource("sb_MouseLeave") as Storyboard;
            Text.Text = link.Text;
            Icon.Source = Services.ResourceService.LoadImage(link.IconPath);
            URL = link.URL;
            // link.Color goes through WPF's ColorConverter, so it must be a color string that
            // converter understands, such as a named color or "#RRGGBB".
            Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(link.Color));
        }

        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Services.StateService.MainWindow.UIDisabled)
                return;
            Cursor = Cursors.Hand;
            BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Services.StateService.MainWindow.UIDisabled)
                return;
            Cursor = Cursors.Arrow;
            BeginStoryboard(SB_MouseLeave);
        }

        private void Self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Services.StateService.MainWindow.UIDisabled)
                return;
            // Process.Start hands the URL to the shell, which opens it with the default handler,
            // for example the browser for an http address.
            System.Diagnostics.Process.Start(URL);
            if (Services.StateService.TrackingEnabled)
            {
                Services.TrackingService.MenuClicked(Text.Text, URL);
            }

        }

        /// <summary>
        /// When the enter storyboard finishes, Glow is left fully visible; the leave handler below
        /// sets it back to 0.
        /// </summary>
        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 1.0;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 0.0;
        }

    }
}
