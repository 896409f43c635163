using System;
using System.IO;

namespace BrivoTra.Services
{
    /// <summary>
    /// The uninstaller's own helpers: the game's shortcuts, found where the downloader made them.
    /// </summary>
    public static partial class UtilService
    {
        /// <summary>
        /// Desktop shortcut named CreateShortcutName to CreateShortcutTarget in the install folder.
        /// </summary>
        internal static void CreateDesktopShortcut()
        {
            ShortcutService.CreateShortCut(DesktopShortcutPath(Environment.SpecialFolder.Desktop, StateService.CreateShortcutName),
                RegistryService.GetInstallPath().TrimEnd('\\') + "\\" + StateService.CreateShortcutTarget, "");
        }

        /// <summary>
        /// Removes the start-menu folder StartMenu\AppPublisher\GameName with its shortcuts.
        /// </summary>
        internal static void RemoveStartMenuShortcuts()
        {
            ShortcutService.DeleteShortCutWindowsAPI(GetStartMenuSubFolder());
        }

        internal static void DeleteResumeDesktopShortcut()
        {
            File.Delete(DesktopShortcutPath(Environment.SpecialFolder.DesktopDirectory, StateService.ResumeShortcutName));
        }

        internal static void DeleteDesktopShortcut()
        {
            File.Delete(DesktopShortcutPath(Environment.SpecialFolder.Desktop, StateService.CreateShortcutName));
        }

        // Built as the downloader's ShortcutService builds it, so both name the same file.
        private static string DesktopShortcutPath(Environment.SpecialFolder desktop, string name)
        {
            return Environment.GetFolderPath(desktop) + "\\" + name + ".lnk";
        }
    }
}
