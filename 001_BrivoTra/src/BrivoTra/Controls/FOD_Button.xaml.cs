/*
 * A clickable image control whose picture is looked up by ImageKey when the control loads, with a
 * black background shown instead in the designer. Hovering sets a hand cursor and plays the
 * sb_MouseEnter storyboard; leaving restores the arrow and plays sb_MouseLeave. When each
 * storyboard completes, the Glow element's opacity is set to 0 or 1. Both hover handlers do
 * nothing while the main window's UI or this button is disabled, unless IgnoreDisabledUI is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.ComponentModel;

using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_Button.xaml
    /// </summary>
    public partial class FOD_Button : UserControl
    {
        public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(string), typeof(FOD_Button));
        public static readonly DependencyProperty IgnoreDisabledUIProperty = DependencyProperty.Register("IgnoreDisabledUI", typeof(bool), typeof(FOD_Button), new PropertyMetadata(false));

        /// <summary>
        /// Both storyboards are fetched once in the constructor with FindResource, which throws if
        /// the key is missing from the control's resources.
        /// </summary>
        private Storyboard SB_MouseEnter;
        private Storyboard SB_MouseLeave;

        internal bool Disabled = false;

        public FOD_Button()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FOD_Button_Loaded);

            SB_MouseEnter = (Storyboard)this.FindResource("sb_MouseEnter");
            SB_MouseLeave = (Storyboard)this.FindResource("sb_MouseLeave");
        }

        private void FOD_Button_Loaded(object sender, RoutedEventArgs e)
        {
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                Self.Background = new SolidColorBrush(Colors.Black);
            }
            else
            {
                // ImageKey is read here rather than in the constructor because values given in
                // markup are assigned after the constructor returns.
                ButtonImage.Source = ResourceService.GetButtonImage(ImageKey);
            }
        }

        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 0.0;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            Glow.Opacity = 1.0;
        }

        public string ImageKey
        {
            get { return (string)GetValue(ImageKeyProperty); }
            set { SetValue(ImageKeyProperty, value); }
        }

        public bool IgnoreDisabledUI
        {
            get { return (bool)GetValue(IgnoreDisabledUIProperty); }
            set { SetValue(IgnoreDisabledUIProperty, value); }
        }

        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            // This parses as (UIDisabled | Disabled) && !IgnoreDisabledUI, so a true
            // IgnoreDisabledUI lets hover run even while either flag is set.
            if (StateService.MainWindow.UIDisabled | Disabled && !IgnoreDisabledUI)
                return;

            this.Cursor = System.Windows.Input.Cursors.Hand;

            this.BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled | Disabled && !IgnoreDisabledUI)
                return;

            this.Cursor = System.Windows.Input.Cursors.Arrow;

            this.BeginStoryboard(SB_MouseLeave);
        }
    }
}
