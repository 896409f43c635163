/*
 * A slideshow control that shows the slides returned by ResourceService, with their titles, and
 * cycles through them on a timer. The constructor loads all slide images and shows the first
 * slide. Start then arms the timer, and each tick advances the index with wrap-around and shows
 * that slide, restarting the timer with the new slide's own lifetime. Clicking opens the current
 * slide's link and, when tracking is on, reports the click.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;

using BrivoTra.Services;
using BrivoTra.Classes.XMLObjects;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ImageSlider.xaml
    /// </summary>
    public partial class FOD_ImageSlider : UserControl
    {
        internal int SlideCount;
        internal int CurrentIndex;
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handlers can change the displayed
        /// elements directly.
        /// </summary>
        internal DispatcherTimer Timer = new DispatcherTimer();

        public FOD_ImageSlider()
        {
            InitializeComponent();

            SlideCount = ResourceService.GetSliderList().Count;
            Timer.Tick += new EventHandler(Timer_Tick);

            if (SlideCount > 0)
            {
                foreach (XO_SliderSlide xo in ResourceService.GetSliderList())
                {
                    // Each image is loaded once here and kept on the slide object, so a slide
                    // change only assigns the stored image.
                    xo.Image = ResourceService.LoadImage(xo.URL);
                }

                // CurrentIndex is still its default of 0, so this shows the first slide.
                Title.Text = ResourceService.GetSlide(CurrentIndex).Title;
                
                if (Title.Text == "")
                {
                    TitleBackground.Visibility = Visibility.Collapsed;
                }

                Image.Source = ResourceService.GetSlide(CurrentIndex).Image;
            }
            else
            {
                this.Visibility = Visibility.Hidden;
                TitleBackground.Visibility = Visibility.Hidden;
            }
        }

        internal void Start()
        {
            // With a single slide there is nothing to rotate to, so the timer is never started.
            if (SlideCount > 1)
            {
                // Lifetime is taken as milliseconds; for example, 5000 keeps the slide up for 5
                // seconds.
                Timer.Interval = new TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
                Timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            CurrentIndex = GetNextIndex();
            LoadNextSlide();
        }

        private void LoadNextSlide()
        {
            // The timer is stopped before the new interval is set and then started again, so the
            // next tick waits the full lifetime of the slide just shown.
            Timer.Stop();

            Title.Text = ResourceService.GetSlide(CurrentIndex).Title;

            if (Title.Text == "")
            {
                TitleBackground.Visibility = Visibility.Collapsed;
            }
            else
            {
                TitleBackground.Visibility = Visibility.Visible;
            }

            Image.Source = ResourceService.GetSlide(CurrentIndex).Image;

            Timer.Interval = new TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
            Timer.Start();
        }

        public int GetNextIndex()
        {
            // The index wraps around: with 3 slides, index 2 gives 0 and index 1 gives 2.
            if (CurrentIndex + 1 == SlideCount)
            {
                return 0;
            }
            else
            {
                return CurrentIndex + 1;
            }
        }

        private void Clicked(object sender, MouseButtonEventArgs e)
        {
            if(StateService.MainWindow.UIDisabled)
                return;

            System.Diagnostics.Process.Start(ResourceService.GetSlide(CurrentIndex).Link);
            if (StateService.TrackingEnabled)
            {
                // Reports the visible title, the file name part of the slide URL, and the link.
                TrackingService.SliderClick(Title.Text, Path.GetFileName(ResourceService.GetSlide(CurrentIndex).URL), ResourceService.GetSlide(CurrentIndex).Link);
            }
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
                return;

            this.Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
                return;

            this.Cursor = Cursors.Arrow;
        }
    }
}
