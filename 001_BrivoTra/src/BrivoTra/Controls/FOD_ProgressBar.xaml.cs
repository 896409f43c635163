/*
 * Displays download, extraction and uninstall progress with an image bar whose width is animated,
 * a percent label, a status line and an extraction line, taking most text from ResourceService
 * strings. Percent only rises between resets made by StartExtract, StartUninstall and Pause. While
 * Paused is set, SetPercent and SetBytes do nothing until Resume.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BrivoTra.Controls
{
    /// <summary>
    /// Interaction logic for FOD_ProgressBar.xaml
    /// </summary>
    public partial class FOD_ProgressBar : UserControl
    {
        private int Percent;
        private Storyboard EaseSB;
        private DoubleAnimation DA;
        private int ExtractFileCount;
        private bool Paused = false;

        public FOD_ProgressBar()
        {
            InitializeComponent();
            EaseSB = this.FindResource("sb_BarAni") as Storyboard;
            // The storyboard's first child must be a DoubleAnimation; DA is kept, and its From and
            // To are rewritten on every update.
            DA = (EaseSB.Children[0] as DoubleAnimation);
            Background.Source = Services.ResourceService.PB_BackgroundImage;
            Bar.Source = Services.ResourceService.PB_FillImage;
            Bar.Width = 0;
            ProgressText.Text = Services.ResourceService.GetString("Initializing");
        }

        public void SetPercent(int percent)
        {
            // Values above 100 or not above the current Percent are dropped, so after 30, a call
            // with 25 or 30 changes nothing.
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
            // Starting from the bar's current width lets each update continue from where the
            // previous animation stood; with 3 pixels per percent, 50% targets 150.
            DA.From = Bar.Width;
            DA.To = Percent * Services.StateService.ProgressBarWidthPerPercent;
            BeginStoryboard(EaseSB);
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {
        }



        internal void SetBytes(long BytesHave,long BytesNeed,TimeSpan Timespan,double Speed)
        {
            if (Paused)
                return;
            // The format receives hours, minutes, seconds, the remaining bytes as text and the
            // speed with two decimals; TimeSpan.Hours is only the hours part, so whole days are
            // not shown.
            ProgressText.Text = String.Format(Services.ResourceService.GetString("DownloadStatus"), Timespan.Hours, Timespan.Minutes, Timespan.Seconds, FormatBytes(BytesNeed - BytesHave), Speed.ToString("0.00"));
        }

        internal void Pause()
        {
            ProgressText.Text = Services.ResourceService.GetString("DownloadPaused");
            ProgressText.Foreground = new SolidColorBrush(Colors.White);
            // Zeroing Percent lets the first SetPercent after Resume move the bar again, whatever
            // value it brings.
            Percent = 0;
            Paused = true;
        }

        private int ConvertBytesToMegabytes(long bytes)
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 1.5 MB gives 2
            // and 2.5 MB also gives 2.
            return Convert.ToInt32((bytes / 1024f/1024f));
        }

        private string FormatBytes(long bytes)
        {
            int k = 1024;
            string[] types = new string[] { "GB", "MB", "KB", "Bytes" };
            // The threshold starts at 1024^3 and the first unit the value exceeds wins, so
            // 5,000,000 bytes gives "4.77 MB", exactly 1024 bytes gives "1024.00 Bytes", and 0 or
            // 1 byte gives "Done".
            long max = (long)Math.Pow(k, types.Length - 1);
            foreach (string type in types)
            {
                if(bytes > max)
                {
                    return String.Format("{0:0.00} {1}", decimal.Divide(bytes, max), type);
                }
                max = max / k;
            }
            return "Done";
        }

        internal void Resume()
        {
            Paused = false;
        }

        internal void SetError(string error)
        {
            // An empty error restores the white startup text; any other text is shown in red.
            if(error == "")
            {
                ProgressText.Text = "Initializing...";
                ProgressText.Foreground = new SolidColorBrush(Colors.White);
            }else
            {
                ProgressText.Text = error;
                ProgressText.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        internal void DownloadComplete()
        {
            ProgressText.Text = Services.ResourceService.GetString("DownloadComplete");
            // The full width is set directly here rather than animated, once the held end value
            // of the last animation is removed.
            Bar.BeginAnimation(WidthProperty, null);
            Bar.Width = Services.StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void UninstallComplete()
        {
            ProgressText.Text = Services.ResourceService.GetString("UninstallComplete");
            Bar.Width = Services.StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void StartExtract()
        {
            ProgressText.Text = "";
            Bar.Width = 0;
            ExtractText.Text = "";
            // Percent must be zeroed here because SetPercent accepts only rising values.
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void StartUninstall()
        {
            ProgressText.Text = Services.ResourceService.GetString("UninstallProgress");
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void SetExtractFile(int FileCount, string FileName)
        {
            // The total comes from SetExtractFileCount, so that must be called first; until then
            // the total shows 0.
            ExtractText.Text = String.Format(Services.ResourceService.GetString("ExtractingFile"), FileCount, ExtractFileCount, FileName);
        }

        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        internal void ExtractComplete()
        {
            ExtractText.Text = Services.ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        internal void SetStats(TimeSpan Timespan, double Speed)
        {
            // Unlike SetBytes, this ignores Paused and takes the remaining bytes from the
            // StateService totals.
            ProgressText.Text = String.Format(Services.ResourceService.GetString("DownloadStatus"), Timespan.Hours, Timespan.Minutes, Timespan.Seconds, FormatBytes(Services.StateService.TotalBytesNeedToDownload - Services.StateService.DownloadedBytes), Speed.ToString("0.00"));
        }
    }
}
