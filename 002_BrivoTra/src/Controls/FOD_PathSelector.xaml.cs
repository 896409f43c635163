using System.Windows.Controls;

namespace BrivoTra.Controls
{
    /// <summary>
    /// The area of the main window where the downloader picks its folder; the uninstaller chooses
    /// no folder, so it stays empty and only takes the configured place.
    /// </summary>
    public partial class FOD_PathSelector : UserControl
    {
        public FOD_PathSelector()
        {
            InitializeComponent();
        }
    }
}
