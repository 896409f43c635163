using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_ExtractProgressBar : UserControl
    {
        /// <summary>
        /// Nothing in this control uses this delegate.
        /// </summary>
        public delegate void UpdateTextDelegate(string message, TextBlock tb);

        private int Percent;
        private Storyboard EaseSB;
        private DoubleAnimation DA;

        private int ExtractFileCount;
        private bool Paused;
        private int FileCount;

        public FOD_ExtractProgressBar()
        {
            InitializeComponent();
            EaseSB = FindResource("sb_BarAni") as Storyboard;
            DA = EaseSB.Children[0] as DoubleAnimation;

            Background.Source = ResourceService.PB_BackgroundImage;
            Bar.Source = ResourceService.PB_FillImage;
        }

        /// <summary>
        /// Sets the percentage level of the Progress Bar to "percent"
        /// </summary>
        /// <param name="percent">The progress amount in percent, this atm has a hard cap of 100</param>
        public void SetPercent(int percent)
        {
            // Values above 100 and any value while paused are dropped, and only rising values move
            // the bar, so the bar never shrinks here.
            if (percent > 100 || Paused)
            { return; }

            if (percent > Percent)
            {
                Percent = percent;
                PercentText.Text = Percent + "%";
                UpdateBarWidth();
            }
        }

        /// <summary>
        /// Updates the percentage bar to the new level
        /// </summary>
        private void UpdateBarWidth()
        {
            // Starting from the current width makes a new animation continue smoothly from
            // wherever a running one has reached.
            DA.From = Bar.Width;
            // Target width is linear in percent, e.g. 50 percent at 3 units per percent gives 150.
            DA.To = Percent * StateService.ProgressBarWidthPerPercent;
            BeginStoryboard(EaseSB);
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {
            /* no-op */
        }

        /// <summary>
        /// Resets the bar and the file counter for a new run; the total is left as it was.
        /// </summary>
        internal void StartExtract()
        {
            Bar.Width = 0;
            FileCount = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        /// <summary>
        /// FilePercent replaces Percent directly, even if lower, unlike SetPercent, so per-file progress can
        /// move the bar back.
        /// </summary>
        internal void SetExtractFile(int FilePercent, string FileName)
        {
            Percent = FilePercent;
            FileCount++;
            // The format string takes the running file number, the expected total and the file
            // name, e.g. file 3 of 10.
            ExtractText.Text = String.Format(ResourceService.GetString("ExtractingFile"), FileCount, ExtractFileCount, FileName);
            PercentText.Text = Percent + "%";
            UpdateBarWidth();
        }

        /// <summary>
        /// Must be called before the first SetExtractFile so the "of" total in the status text is
        /// correct.
        /// </summary>
        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        internal void ExtractComplete()
        {
            ExtractText.Text = ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        /// <summary>
        /// Marshalled onto the UI thread at background priority, so this one may be called from a
        /// worker thread.
        /// </summary>
        internal void StartPrereq()
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
            {
                ExtractText.Text = ResourceService.GetString("InstallingPrerequisites");
                PercentText.Text = "";
            }));
        }

        /// <summary>
        /// Updates a textblock to a new string
        /// </summary>
        /// <param name="message">The message to display on the text block</param>
        /// <param name="tb">The textblock instance that needs to be updated</param>
        private void UpdateText(string message, TextBlock tb)
        {
            tb.Text = message;
        }
    }
}
