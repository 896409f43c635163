/*
 * Shows a clickable link built from an XO_Link. The constructor copies the link's text, icon, URL
 * and color into the named XAML elements. Hovering swaps the cursor and plays the enter or leave
 * storyboard, and a mouse press opens the URL and may report the click. Every mouse handler first
 * checks StateService.MainWindow.UIDisabled and does nothing while it is set.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_ImageLink : UserControl
    {
        private string URL;
        private Storyboard SB_MouseEnter;
        private Storyboard SB_MouseLeave;

        public FOD_ImageLink(XO_Link link)
        {
            InitializeComponent();
            // Both storyboards must exist in the control's resources: FindResource throws if a key
            // is missing, and the cast fails if the resource is not a Storyboard.
            SB_MouseEnter = (Storyboard)FindResource("sb_MouseEnter");
            SB_MouseLeave = (Storyboard)FindResource("sb_MouseLeave");
            Text.Text = link.Text;
            Icon.Source = ResourceService.LoadImage(link.IconPath);
            URL = link.URL;
            // ConvertFromString accepts named or hex color strings and throws on one it cannot
            // parse.
            Text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(link.Color));
        }

        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
                return;

            Cursor = Cursors.Hand;
            BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
                return;

            Cursor = Cursors.Arrow;
            BeginStoryboard(SB_MouseLeave);
        }

        private void Self_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
                return;

            // Tracking runs only after Process.Start returns, so a click whose launch throws is
            // not reported.
            Process.Start(URL);
            if (StateService.TrackingEnabled)
                TrackingService.MenuClicked(Text.Text, URL);
        }

        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 1;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 0;
        }
    }
}
