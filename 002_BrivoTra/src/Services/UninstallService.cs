using System;
using System.Collections.Generic;
using System.IO;

namespace BrivoTra.Services
{
    /// <summary>
    /// Removes what the downloader's install left: the game's registry keys and its files.
    /// </summary>
    public static class UninstallService
    {
        /// <summary>
        /// Deletes the game's keys under both registry roots.
        /// </summary>
        internal static void DeleteRegistryEntries()
        {
            RegistryService.Cleanup(RegistryService.SoftwareRootKey);
            RegistryService.Cleanup(RegistryService.UninstallRootKey);
        }

        /// <summary>
        /// Deletes the files and folders of the install folder, keeping the UninstallExcludes
        /// folders, the screenshots folder when asked, and the running uninstaller itself. The
        /// install folder goes too once nothing is kept in it.
        /// </summary>
        internal static void RemoveGame(bool keepScreenshots)
        {
            string installPath = RegistryService.GetInstallPath();
            List<string> keep = new List<string>();
            foreach (PreReqs exclude in StateService.UninstallExcludes)
            {
                keep.Add(FullPath(Path.Combine(exclude.GetFileParams == "" ? installPath : exclude.GetFileParams, exclude.GetFilePath)));
            }
            if (keepScreenshots)
            {
                keep.Add(FullPath(Path.Combine(installPath, "screenshots")));
            }
            if (RemoveFolderContent(installPath, keep))
            {
                Directory.Delete(installPath);
            }
        }

        /// <summary>
        /// True when the folder was emptied, false when something in it was kept.
        /// </summary>
        private static bool RemoveFolderContent(string folder, List<string> keep)
        {
            bool emptied = true;
            foreach (string file in Directory.GetFiles(folder))
            {
                if (string.Equals(FullPath(file), FullPath(UtilService.AssemblyPath), StringComparison.OrdinalIgnoreCase))
                {
                    emptied = false;
                    continue;
                }
                File.Delete(file);
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                if (!keep.Exists(k => string.Equals(k, FullPath(dir), StringComparison.OrdinalIgnoreCase)) && RemoveFolderContent(dir, keep))
                {
                    Directory.Delete(dir);
                }
                else
                {
                    emptied = false;
                }
            }
            return emptied;
        }

        private static string FullPath(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
