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
        /// RemoveGame tells these the number of files it removes, then the percent and name of
        /// each removed file; the uninstall window points them at its progress control.
        /// </summary>
        internal static Action<int> FileCountReported;
        internal static Action<int, string> FileRemoved;

        /// <summary>
        /// Deletes the game's keys under both registry roots.
        /// </summary>
        internal static void DeleteRegistryEntries()
        {
            // RemoveGame needs the install path kept in the uninstall key, so it is read (and
            // cached) before the key goes.
            RegistryService.GetInstallPath();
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
            List<string> files = new List<string>();
            List<string> folders = new List<string>();
            if (ListRemovals(installPath, keep, files, folders))
            {
                folders.Add(installPath);
            }
            FileCountReported?.Invoke(files.Count);
            for (int i = 0; i < files.Count; i++)
            {
                File.Delete(files[i]);
                FileRemoved?.Invoke((i + 1) * 100 / files.Count, Path.GetFileName(files[i]));
            }
            folders.ForEach(Directory.Delete);
        }

        /// <summary>
        /// Adds the folder's files to remove, then each subfolder to remove after its content.
        /// True when nothing in the folder is kept.
        /// </summary>
        private static bool ListRemovals(string folder, List<string> keep, List<string> files, List<string> folders)
        {
            bool emptied = true;
            foreach (string file in Directory.GetFiles(folder))
            {
                if (string.Equals(FullPath(file), FullPath(UtilService.AssemblyPath), StringComparison.OrdinalIgnoreCase))
                {
                    emptied = false;
                    continue;
                }
                files.Add(file);
            }
            foreach (string dir in Directory.GetDirectories(folder))
            {
                if (!keep.Exists(k => string.Equals(k, FullPath(dir), StringComparison.OrdinalIgnoreCase)) && ListRemovals(dir, keep, files, folders))
                {
                    folders.Add(dir);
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
