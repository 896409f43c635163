/*
 * Creates and removes Windows shortcut files for the installed game through the Windows Script
 * Host COM library. The three Create methods read the shortcut name and target from StateService
 * and do nothing when either is empty. Otherwise they build the target as a path under
 * LocalInstallPath and pass it to CreateShortCutWindowsAPI, which chooses the .lnk location and
 * writes the file. The Create and DeleteResume methods log errors and report them to
 * TrackingService instead of throwing. CreateShortCutWindowsAPI and DeleteShortCutWindowsAPI let
 * their exceptions reach the caller.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using IWshRuntimeLibrary;
using System.Runtime.InteropServices.ComTypes;

namespace BrivoTra.Services
{
    public static class ShortcutService
    {
        public static void CreateDesktopShortcut()
        {
            try
            {

                if(StateService.CreateShortcutName == "" || StateService.CreateShortcutTarget == "")
                    return;

                // An existing shortcut of that name on the desktop is kept.
                if(System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + StateService.CreateShortcutName + ".lnk"))
                    return;

                // Trimming first avoids a doubled separator. An install path of C:\Games\X\ with
                // target game.exe gives C:\Games\X\game.exe.
                string NewPath = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateShortcutTarget;
                ShortcutService.CreateShortCutWindowsAPI(StateService.CreateShortcutName, NewPath);
            }
            catch (Exception ex)
            {
                BrivoTra.Tracking.writeErrorLog(ex.Message);
                BrivoTra.Tracking.writeErrorLog(ex.Source);
                BrivoTra.Tracking.writeErrorLog(ex.StackTrace);

                TrackingService.Exception(ex, "createShortcut", "low");
            }
        }

        internal static void CreateStartMenuShortcut()
        {
            try
            {

                if (StateService.CreateShortcutName == "" || StateService.CreateShortcutTarget == "")
                    return;

                if (System.IO.File.Exists(StateService.CreateShortcutName + ".lnk"))
                    return;

                string NewPath = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateShortcutTarget;

                string CompleteStartMenuPath = UtilService.GetStartMenuSubFolder();
                // The start menu subfolder from UtilService is created here in advance.
                // CreateShortCutWindowsAPI separately builds and creates its own folder from
                // AppPublisher and GameName.
                Directory.CreateDirectory(CompleteStartMenuPath);

                ShortcutService.CreateShortCutWindowsAPI(StateService.CreateShortcutName, NewPath, "", "StartMenu");
            }
            catch (Exception ex)
            {
                BrivoTra.Tracking.writeErrorLog(ex.Message);
                BrivoTra.Tracking.writeErrorLog(ex.Source);
                BrivoTra.Tracking.writeErrorLog(ex.StackTrace);

                TrackingService.Exception(ex, "createShortcut", "low");
            }
        }

        public static void CreateUninstallStartMenuShortcut()
        {
            try
            {

                if (StateService.CreateUninstallShortcutName == "" || StateService.CreateUninstallShortcutTarget == "")
                    return;

                string UninstallShortcutName = StateService.CreateUninstallShortcutName;
                // This compares the name with the value it was just copied from, so the test
                // always holds and the game name is always put in front. With the default name,
                // the shortcut is called GameName followed by " uninstall".
                if (UninstallShortcutName.Equals(StateService.CreateUninstallShortcutName))
                {
                    UninstallShortcutName = StateService.GameName + " " + UninstallShortcutName;
                }

                if (System.IO.File.Exists(UninstallShortcutName + ".lnk"))
                    return;

                string NewPath = StateService.LocalInstallPath.TrimEnd('\\') + "\\" + StateService.CreateUninstallShortcutTarget;
                string CompleteStartMenuPath = UtilService.GetStartMenuSubFolder();
                Directory.CreateDirectory(CompleteStartMenuPath);

                ShortcutService.CreateShortCutWindowsAPI(UninstallShortcutName, NewPath, "", "StartMenu");
            }
            catch (Exception ex)
            {
                BrivoTra.Tracking.writeErrorLog(ex.Message);
                BrivoTra.Tracking.writeErrorLog(ex.Source);
                BrivoTra.Tracking.writeErrorLog(ex.StackTrace);

                TrackingService.Exception(ex, "createRegistryKey", "low");
            }
        }

        
        public static void DeleteResumeDesktopShortcut()
        {
            try
            {
                // File.Delete does nothing when the file is missing, so an absent shortcut is not
                // an error. This path uses the DesktopDirectory folder.
                System.IO.File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + StateService.ResumeShortcutName + ".lnk");
            }
            catch (Exception ex)
            {
                BrivoTra.Tracking.writeErrorLog(ex.Message);
                BrivoTra.Tracking.writeErrorLog(ex.Source);
                BrivoTra.Tracking.writeErrorLog(ex.StackTrace);

                TrackingService.Exception(ex, "deleteShortcut", "low");
            }            
        }

        /// <summary>
        /// The location string selects the folder. Any value other than Desktop or StartMenu
        /// returns without creating anything.
        /// </summary>
        public static void CreateShortCutWindowsAPI(String sShortCutDisplayName, String sTargetPath, String sArguments = "", String sShortcutLocation = "Desktop")
        {
            WshShell shell = new WshShell();
            String lnkPath = "";
            
            switch(sShortcutLocation)
            {
                case "Desktop":
                {
                    String DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    lnkPath = DesktopPath + "\\" + sShortCutDisplayName + ".lnk";
                    break;
                }
                case "StartMenu":
                {
                            var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);

                            // Start menu shortcuts go into a publisher\game subfolder, for example
                            // StartMenu\Publisher\Game\Name.lnk, which is created if it is
                            // missing.
                            lnkPath = System.IO.Path.Combine(myDocuments, StateService.AppPublisher, StateService.GameName);

                            if (!System.IO.Directory.Exists(lnkPath))
                                System.IO.Directory.CreateDirectory(lnkPath);

                            lnkPath = System.IO.Path.Combine( lnkPath, sShortCutDisplayName + ".lnk");

                    break;
                }
                default:
                {
                    return;
                }
            }

            Tracking.writeLog("creating icon in " + lnkPath);
            // CreateShortcut only prepares the shortcut object; nothing is written to disk until
            // Save.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(lnkPath);

            shortcut.Description = sShortCutDisplayName;
            shortcut.TargetPath = sTargetPath;
            shortcut.Arguments = sArguments;
            // The working directory is the install root, not the target's own folder, which
            // matters when the target sits in a subfolder.
            shortcut.WorkingDirectory = StateService.LocalInstallPath;
            shortcut.Save();
        }

        public static void DeleteShortCutWindowsAPI(string shortcutFolder)
        {
            if (System.IO.Directory.Exists(shortcutFolder))
            {
                
                // The folder and everything in it are deleted recursively, so the argument must be
                // the shortcut folder itself. A missing folder is skipped silently.
                System.IO.Directory.Delete(shortcutFolder, true);
            }
        }
    }
}
