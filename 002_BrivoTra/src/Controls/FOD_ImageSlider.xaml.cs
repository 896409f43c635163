/*
 * Rotates promotion slides from ResourceService. It shows each slide's image and title, then uses
 * a DispatcherTimer whose interval is reset per slide from that slide's Lifetime. Clicking a slide
 * opens its http or https link and optionally reports the click to TrackingService. Start must be
 * called for rotation to begin, and it only begins when more than one slide exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using BrivoTra.Services;

namespace BrivoTra.Controls
{
    /// <summary>
    /// This is the ImageSlider which plays the pictures of the promotion slides
    /// </summary>
    public partial class FOD_ImageSlider : UserControl
    {
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the handlers can change elements
        /// directly.
        /// </summary>
        internal DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// This count is read once in the constructor; GetNextIndex wraps using this cached value.
        /// </summary>
        internal int SlideCount;

        /// <summary>
        /// The index starts at 0, since an int field defaults to zero, and is shared by the
        /// display, click and tracking code.
        /// </summary>
        internal int CurrentIndex;

        public FOD_ImageSlider()
        {
            InitializeComponent();
            SlideCount = ResourceService.GetSliderList().Count;
            Timer.Tick += new EventHandler(Timer_Tick);

            if (SlideCount > 0)
            {
                // Every image is loaded up front and stored on its slide, so later ticks only
                // reassign Image.Source.
                foreach (BrivoTra.Classes.XMLObjects.XO_SliderSlide o in ResourceService.GetSliderList())
                {
                    o.Image = ResourceService.LoadImage(o.URL);
                }
                Title.Text = ResourceService.GetSlide(CurrentIndex).Title;

                // An empty title hides the title band.
                if (Title.Text == "")
                {
                    TitleBackground.Visibility = Visibility.Collapsed;
                }

                Image.Source = ResourceService.GetSlide(CurrentIndex).Image;
            }
            else
            {
                // With no slides the whole control is hidden, and the constructor does not index
                // the list.
                Visibility = Visibility.Hidden;
                TitleBackground.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Starts the image slider (tick start)
        /// </summary>
        internal void Start()
        {
            // With zero or one slide the timer never starts, so a single slide stays static.
            if (SlideCount > 1)
            { /* Start the timer only if it is not only one image there */
                // Lifetime is taken as milliseconds; for example, a Lifetime of 5000 gives a
                // 5-second interval.
                Timer.Interval = new TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
                Timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The index is advanced before loading, so LoadNextSlide always shows the slide at the
            // new CurrentIndex.
            CurrentIndex = GetNextIndex();
            LoadNextSlide();
        }

        /// <summary>
        /// Loads the next slide as indicated by CurrentIndex
        /// </summary>
        private void LoadNextSlide()
        {
            // The timer is stopped and restarted so the next countdown begins now and uses the new
            // slide's own Lifetime.
            Timer.Stop();
            Title.Text = ResourceService.GetSlide(CurrentIndex).Title;

            if (Title.Text == "")
            {
                TitleBackground.Visibility = Visibility.Collapsed;
            }
            else
            {
                // This restores the band if the previous slide's empty title had collapsed it.
                TitleBackground.Visibility = Visibility.Visible;
            }

            Image.Source = ResourceService.GetSlide(CurrentIndex).Image;
            Timer.Interval = new TimeSpan(0, 0, 0, 0, ResourceService.GetSlide(CurrentIndex).Lifetime);
            Timer.Start();
        }

        /// <summary>
        /// Gets the next index to use, returns 0 if at the end of the list
        /// </summary>
        /// <returns>The number of the next index</returns>
        public int GetNextIndex()
        {
            // Example: with SlideCount 3, index 2 wraps to 0 and index 1 gives 2.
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
            // Clicks do nothing while the main window's UI is disabled.
            if (StateService.MainWindow.UIDisabled)
            {
                return;
            }
            
            Uri linkUri;
            // Only absolute http or https links are launched. A malformed, relative or
            // other-scheme link skips the launch, but tracking below still runs.
            if (Uri.TryCreate(ResourceService.GetSlide(CurrentIndex).Link, UriKind.Absolute, out linkUri)
                && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(linkUri.AbsoluteUri);
            }
            if (StateService.TrackingEnabled)
            {
                // The report holds the displayed title, the file name taken from the image URL
                // (for example "a/b.png" gives "b.png") and the raw link.
                TrackingService.SliderClick(Title.Text, Path.GetFileName(ResourceService.GetSlide(CurrentIndex).URL), ResourceService.GetSlide(CurrentIndex).Link);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // The cursor stays unchanged while the UI is disabled, matching the click handler.
            if (StateService.MainWindow.UIDisabled)
            {
                return;
            }
            
            Cursor = Cursors.Hand;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (StateService.MainWindow.UIDisabled)
            {
                return;
            }
            
            Cursor = Cursors.Arrow;
        }
    }
}
