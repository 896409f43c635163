/*
 * Shows uninstall progress with the same easing bar as the download bar. StartUninstall resets it,
 * and SetUninstallCount stores the total. Each SetUninstall call counts one file, writes
 * "[done/total] name" and animates the bar to the given percent.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BrivoTra.Services;

namespace BrivoTra.Controls
{
    public partial class FOD_UninstallBar : UserControl
    {
        private int Percent;
        private Storyboard EaseSB;
        private DoubleAnimation DA;
        private int UninstallCount;
        private bool Paused;
        private int FileCount;

        public FOD_UninstallBar()
        {
            InitializeComponent();
            EaseSB = FindResource("sb_BarAni") as Storyboard;
            DA = EaseSB.Children[0] as DoubleAnimation;
            Background.Source = ResourceService.PB_BackgroundImage;
            Bar.Source = ResourceService.PB_FillImage;
        }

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
            DA.From = Bar.Width;
            DA.To = Percent * StateService.ProgressBarWidthPerPercent;
            BeginStoryboard(EaseSB);
        }

        private void sb_BarAni_Complete(object sender, EventArgs e)
        {
        }

        internal void StartUninstall()
        {
            Bar.Width = 0;
            FileCount = 0;
            ExtractText.Text = "";
            Percent = 0;
            PercentText.Text = Percent + "%";
        }

        internal void SetUninstall(int FilePercent, string FileName)
        {
            // Unlike SetPercent, this skips the pause and range checks and may lower Percent; e.g.
            // after 3 calls with a total of 10 the line reads "[3/10] name".
            Percent = FilePercent;
            FileCount++;
            ExtractText.Text = string.Format("[{0}/{1}] {2}", FileCount, UninstallCount, FileName);
            PercentText.Text = Percent + "%";
            UpdateBarWidth();
        }

        internal void SetUninstallCount(int FileCount)
        {
            // The parameter hides the FileCount field, so only the total is set here and the
            // running counter is left as it is.
            UninstallCount = FileCount;
        }
    }
}
