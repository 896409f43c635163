/*
 * Displays download, extraction and uninstall progress. SetPercent animates the fill image toward
 * Percent times StateService.ProgressBarWidthPerPercent, while the other methods rewrite the
 * status, percent and extract lines for each phase. Pause and Resume toggle a flag that makes
 * SetPercent and SetBytes ignore input, and Pause also zeroes Percent. StartExtract and
 * StartUninstall reset the bar, and SetExtractFileCount must be called before SetExtractFile for
 * the total to show.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_ProgressBar : UserControl
    {
        private int Percent;
        private Storyboard EaseSB;
        private DoubleAnimation DA;
        private int ExtractFileCount;
        private bool Paused;

        public FOD_ProgressBar()
        {
            InitializeComponent();
            EaseSB = FindResource("sb_BarAni") as Storyboard;
            DA = EaseSB.Children[0] as DoubleAnimation;
            Background.Source = ResourceService.PB_BackgroundImage;
            Bar.Source = ResourceService.PB_FillImage;
            Bar.Width = 0;
            ProgressText.Text = ResourceService.GetString("Initializing");
        }

        public void SetPercent(int percent)
        {
            // Percent only rises: values above 100, calls while paused and values not above the
            // current one are dropped. Because Pause zeroes Percent, after Resume a value such as
            // 35 is accepted again even if 40 was shown before.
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
            // From is the current width, so each step eases on from where the bar already is; e.g.
            // with 4 units per percent, 50 targets a width of 200.
            DA.From = Bar.Width;
            DA.To = Percent * StateService.ProgressBarWidthPerPercent;
            BeginStoryboard(EaseSB);
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {
        }

        internal void SetBytes(long BytesHave, long BytesNeed, TimeSpan Timespan, double Speed)
        {
            if (Paused)
                return;

            // Placeholders 0 to 2 take the Hours, Minutes and Seconds parts, so whole days are not
            // shown; 3 is the remaining byte count and 4 is the speed with two decimals.
            ProgressText.Text = string.Format(ResourceService.GetString("DownloadStatus"),
                Timespan.Hours, Timespan.Minutes, Timespan.Seconds,
                FormatBytes(BytesNeed - BytesHave), Speed.ToString("0.00"));
        }

        internal void Pause()
        {
            ProgressText.Text = ResourceService.GetString("DownloadPaused");
            ProgressText.Foreground = new SolidColorBrush(Colors.White);
            Percent = 0;
            Paused = true;
        }

        private string FormatBytes(long bytes)
        {
            const int scale = 1024;
            string[] orders = new string[] { "GB", "MB", "KB", "Bytes" };
            // Starts at 1024^3 and divides by 1024 for each smaller unit; e.g. 1,572,864 is not
            // above 1,073,741,824 but is above 1,048,576, giving "1.50 MB". The test is strictly
            // greater, so exactly 1024 prints as "1024.00 Bytes", and 0 or 1 falls through to
            // "Done".
            long max = (long)Math.Pow(scale, orders.Length - 1);

            foreach (string order in orders)
            {
                if (bytes > max)
                    return string.Format("{0:0.00} {1}", decimal.Divide(bytes, max), order);

                max /= scale;
            }
            return "Done";
        }

        internal void Resume()
        {
            Paused = false;
        }

        internal void SetError(string error)
        {
            // An empty error restores the white initializing text; any other message is shown in
            // red.
            if (error == "")
            {
                ProgressText.Text = "Initializing...";
                ProgressText.Foreground = new SolidColorBrush(Colors.White);
                return;
            }
            ProgressText.Text = error;
            ProgressText.Foreground = new SolidColorBrush(Colors.Red);
        }

        internal void DownloadComplete()
        {
            ProgressText.Text = ResourceService.GetString("DownloadComplete");
            // Sets the full width directly instead of through the easing storyboard.
            Bar.Width = StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void UninstallComplete()
        {
            ProgressText.Text = ResourceService.GetString("UninstallComplete");
            Bar.Width = StateService.ProgressBarWidthPerPercent * 100;
        }

        internal void StartExtract()
        {
            ProgressText.Text = "";
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void StartUninstall()
        {
            ProgressText.Text = ResourceService.GetString("UninstallProgress");
            Bar.Width = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void SetExtractFile(int FileCount, string FileName)
        {
            ExtractText.Text = string.Format(ResourceService.GetString("ExtractingFile"), FileCount, ExtractFileCount, FileName);
        }

        internal void SetExtractFileCount(int FileCount)
        {
            ExtractFileCount = FileCount;
        }

        internal void ExtractComplete()
        {
            ExtractText.Text = ResourceService.GetString("ExtractingComplete");
            PercentText.Text = "";
        }

        internal void SetStats(TimeSpan Timespan, double Speed)
        {
            // Unlike SetBytes, this reads the byte totals from StateService and is not blocked
            // while paused.
            ProgressText.Text = string.Format(ResourceService.GetString("DownloadStatus"),
                Timespan.Hours, Timespan.Minutes, Timespan.Seconds,
                FormatBytes(StateService.TotalBytesNeedToDownload - StateService.DownloadedBytes), Speed.ToString("0.00"));
        }
    }
}
