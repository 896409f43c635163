using System;
using System.Collections.Generic;
using System.IO;

namespace BrivoTra.Services
{
    /// <summary>
    /// Leaves behind what the uninstaller needs to find and remove the game again.
    /// </summary>
    public static class UninstallService
    {
        /// <summary>
        /// Writes the Windows uninstall entry for the game key, uninst.info ("gamekey|duid", the
        /// uninstaller's fallback) in the install folder and the uninstall start-menu shortcut. A
        /// failure is reported like the other install steps and does not stop the install.
        /// </summary>
        internal static void CreateUninstallerSystemEntries(MainWindow mainWindow)
        {
            string installPath = StateService.LocalInstallPath.TrimEnd('\\');
            try
            {
                File.WriteAllText(installPath + "\\uninst.info", StateService.GameKey + "|" + StateService.RandDUID);
                RegistryService.SetKeyValues(RegistryService.UninstallRootKey, new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("DisplayName", StateService.AppName != "" ? StateService.AppName : StateService.GameName),
                    new KeyValuePair<string, string>("DisplayVersion", StateService.AppVersion),
                    new KeyValuePair<string, string>("Publisher", StateService.AppPublisher),
                    new KeyValuePair<string, string>("URLInfoAbout", StateService.AppUrl),
                    new KeyValuePair<string, string>("HelpLink", StateService.HelpUrl),
                    new KeyValuePair<string, string>("URLUpdateInfo", StateService.AppPublisherUrl),
                    new KeyValuePair<string, string>("Comments", StateService.AppCopyright),
                    new KeyValuePair<string, string>("DisplayIcon", installPath + "\\" + StateService.AppDisplayIcon),
                    new KeyValuePair<string, string>("InstallLocation", installPath),
                    new KeyValuePair<string, string>("LocalInstallPath", installPath),
                    new KeyValuePair<string, string>("UninstallString", "\"" + installPath + "\\" + StateService.CreateUninstallShortcutTarget + "\" /gk " + StateService.GameKey + " /duid " + StateService.RandDUID)
                });
            }
            catch (Exception ex)
            {
                Tracking.writeErrorLog(ex.Message);
                TrackingService.Exception(ex, "createRegistryKey", "low");
            }
            ShortcutService.CreateUninstallStartMenuShortcut();
        }
    }
}
