using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using BrivoTra.Services;
using System.Threading;
using System;
using System.Windows.Threading;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ExtractProgressBar.xaml
    /// </summary>
    public partial class FOD_ExtractProgressBar : UserControl
    {
        /// <summary>
        /// Used to output to the screen
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tb"></param>
        public delegate void UpdateTextDelegate(string message, TextBlock tb);

        /// <summary>
        /// Last shown percent; SetPercent only ever raises it, and StartExtract sets it back to 0.
        /// </summary>
        private int Percent;
        private Boolean Paused = false;

        private Storyboard EaseSB;
        /// <summary>
        /// The storyboard's only animation; its From and To are rewritten before each run.
        /// </summary>
        private DoubleAnimation DA;

        private int FileCount = 0;
        private int ExtractFileCount;

        public FOD_ExtractProgressBar()
        {
            InitializeComponent();

            EaseSB = (this.FindResource("sb_BarAni") as Storyboard);
            DA = EaseSB.Children[0] as DoubleAnimation;

            Background.Source = ResourceService.PB_BackgroundImage;
            Bar.Source = ResourceService.PB_FillImage;
        }

        /// <summary>
        /// Values above 100 and values not above the current percent are ignored, so the bar never
        /// moves backwards: with 40 shown, 35 changes nothing and 55 animates to 55.
        /// </summary>
        public void SetPercent(int percent)
        {
            if (percent > 100 || Paused)
                return;

            if (percent > Percent)
            {
                Percent = percent;
                PercentText.Text = Percent + "%";

                UpdateBarWidth();
            }
        }
        private void UpdateBarWidth()
        {
            // Starts from the current width so a run that replaces an unfinished one continues
            // smoothly instead of jumping.
            DA.From = Bar.Width;
            // Width is linear in percent, e.g. 50% at 4 units per percent gives 200.
            DA.To = Percent * StateService.ProgressBarWidthPerPercent;

            this.BeginStoryboard(EaseSB);
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Resets variables in the progress bar for start of file extraction
        /// </summary>
        internal void StartExtract()
        {
            // Sets the width directly with no animation so a new extraction starts from an empty
            // bar; the held end value of an earlier animation is removed first.
            Bar.BeginAnimation(WidthProperty, null);
            Bar.Width = 0;
            FileCount = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        /// <summary>
        /// Updates text on progress bar
        /// </summary>
        /// <param name="FilePercent"></param>
        /// <param name="FileName"></param>
        internal void SetExtractFile(int FilePercent, String FileName)
        {
            // Unlike SetPercent this assigns directly, so the bar may move backwards at the start
            // of each file.
            Percent = FilePercent;
            // The count is raised before formatting, so the first file shows as 1 of
            // ExtractFileCount.
            ExtractText.Text = string.Format(ResourceService.GetString("ExtractingFile"), ++FileCount, ExtractFileCount, FileName);
            PercentText.Text = Percent + "%";
            UpdateBarWidth();
        }

        /// <summary>
        /// Sets the total number of files to be extracted
        /// </summary>
        /// <param name="FileCount"></param>
        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        /// <summary>
        /// updates text on progress bar
        /// </summary>
        internal void ExtractComplete()
        {
            ExtractText.Text = ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        /// <summary>
        /// set text to progress bar
        /// </summary>
        internal void StartPrereq()
        {
            // Marshalled onto the UI thread because this may be called from a background worker;
            // the other methods touch the text blocks directly.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new ThreadStart(() =>
                {
                    ExtractText.Text = ResourceService.GetString("InstallingPrerequisites");
                    PercentText.Text = "";
                }));
        }

        private void UpdateText(string message, TextBlock tb)
        {
            tb.Text = message;
        }
    }
}
