/*
 * An image button whose picture is looked up through ResourceService by ImageKey when the control
 * loads. Hovering plays the sb_MouseEnter and sb_MouseLeave storyboards, and their completion
 * handlers switch the Glow element off and back on. Hover effects are skipped while the main
 * window's UIDisabled flag or this button's own Disabled flag is set, unless IgnoreDisabledUI is
 * true.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_Button : UserControl
    {
        /// <summary>
        /// There is no default metadata, so the key stays null until it is set, and it is read only
        /// once, in FOD_Button_Loaded.
        /// </summary>
        public static readonly DependencyProperty ImageKeyProperty = DependencyProperty.Register("ImageKey", typeof(string), typeof(FOD_Button));
        /// <summary>
        /// When this is true, the hover cursor and animations run even while the UI or this button
        /// is disabled.
        /// </summary>
        public static readonly DependencyProperty IgnoreDisabledUIProperty = DependencyProperty.Register("IgnoreDisabledUI", typeof(bool), typeof(FOD_Button), new PropertyMetadata(false));

        /// <summary>
        /// Both storyboards are fetched once in the constructor. FindResource throws if either key
        /// is missing.
        /// </summary>
        private Storyboard SB_MouseEnter;
        private Storyboard SB_MouseLeave;

        /// <summary>
        /// This flag can be set from elsewhere in the assembly and is checked alongside
        /// StateService.MainWindow.UIDisabled.
        /// </summary>
        internal bool Disabled = false;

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

        public FOD_Button()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(FOD_Button_Loaded);
            SB_MouseEnter = (Storyboard)FindResource("sb_MouseEnter");
            SB_MouseLeave = (Storyboard)FindResource("sb_MouseLeave");
        }

        private void FOD_Button_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer a plain black background is painted instead of looking up the
            // runtime button image.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                Self.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
            else
            {
                ButtonImage.Source = ResourceService.GetButtonImage(ImageKey);
            }
        }

        private void sb_MouseEnter_Completed(object sender, EventArgs e)
        {
            // Stop the glowing effect
            Glow.Opacity = 0.0d;
        }

        private void sb_MouseLeave_Completed(object sender, EventArgs e)
        {
            // Re-enable the glowing effect
            Glow.Opacity = 1.0d;
        }

        /// <summary>
        /// Example: if UIDisabled is true and IgnoreDisabledUI is false, the handler returns at
        /// once and the cursor and Glow stay unchanged.
        /// </summary>
        private void Self_MouseEnter(object sender, MouseEventArgs e)
        {
            // Exit early if the UI is disabled
            if ((StateService.MainWindow.UIDisabled || Disabled) && !IgnoreDisabledUI)
            { return; }

            // Start animations
            Cursor = Cursors.Hand;
            BeginStoryboard(SB_MouseEnter);
        }

        private void Self_MouseLeave(object sender, MouseEventArgs e)
        {
            // Exit early if the UI is disabled
            if ((StateService.MainWindow.UIDisabled || Disabled) && !IgnoreDisabledUI)
            { return; }

            // The cursor is restored to Arrow here; a disabled UI skips this step as well.
            Cursor = Cursors.Arrow;
            BeginStoryboard(SB_MouseLeave);
        }
    }
}
