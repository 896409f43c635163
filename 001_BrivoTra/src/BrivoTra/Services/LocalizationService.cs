/*
 * Fills the main window's static labels from resource strings by key. The three info labels get
 * only their captions here; Init then overwrites them with caption plus value, so this must run
 * first.
 */
using System.Text;

namespace BrivoTra.Services
{
    class LocalizationService
    {
        public static void InitLocalization(MainWindow mainWindow)
        {
            mainWindow.WhereText.Text = ResourceService.GetString("WhereToInstall");
            mainWindow.ChangeText.Text = ResourceService.GetString("ChangePath");

            mainWindow.InfoText_FreeDisc.Text = ResourceService.GetString("FreeDiscSpace");
            mainWindow.InfoText_NetFramework.Text = ResourceService.GetString("NetFramework");
            mainWindow.InfoText_RequiredDisc.Text = ResourceService.GetString("RequiredDiscSpace");
            
            mainWindow.Text_CreateDesktopIcon.Text = ResourceService.GetString("CreateDesktopIcon");
            mainWindow.Text_CreateStartMenuIcon.Text = ResourceService.GetString("CreateStartMenuIcon");
            mainWindow.Text_LaunchGameAfterInstall.Text = ResourceService.GetString("LaunchGameAfterInstall");
        }
    }
}
