using System;
using System.IO;
using Microsoft.Win32;

namespace BrivoTra.Services
{
    /// <summary>
    /// The downloader's own helpers: sizes, progress, folders and the resume shortcut.
    /// </summary>
    public static partial class UtilService
    {
        /// <summary>
        /// Whole percent of done against total; 0 while the total is 0.
        /// </summary>
        internal static int CalculatePercent(long done, long total)
        {
            return total == 0 ? 0 : (int)(done * 100 / total);
        }

        /// <summary>
        /// Bytes the install needs: the parts' download size, as asked of the server once
        /// CollectContentLengths has run and as configured before, plus the installed size.
        /// </summary>
        internal static ulong CalculateNeededSpace()
        {
            long download = StateService.TotalRemoteContainerLength > 0 ? StateService.TotalRemoteContainerLength : StateService.ClientContainer.ContainerDownloadSize;
            return (ulong)(download + StateService.ClientContainer.ClientInstallSize);
        }

        /// <summary>
        /// Free bytes on the drive that holds the path; the folder need not exist yet.
        /// </summary>
        internal static ulong GetFreeSpaceOfPathInBytes(string path)
        {
            return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        /// <summary>
        /// Length of a partly or fully downloaded part, 0 when it is not there.
        /// </summary>
        internal static long GetLocalContentLength(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        internal static void CreateDirectoryRecursively(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Version of the installed .NET Framework 4, or "unknown" where the registry has none.
        /// </summary>
        internal static string GetDotNetVersion()
        {
            try
            {
                return (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Version", null) ?? Unknown;
            }
            catch (Exception)
            {
                return Unknown;
            }
        }

        /// <summary>
        /// The desktop shortcut named ResumeShortcutName starts this program again with the
        /// install folder, so IsResume continues the download there.
        /// </summary>
        internal static void CreateResumeDesktopShortcut()
        {
            ShortcutService.CreateShortCutWindowsAPI(StateService.ResumeShortcutName, AssemblyPath, "/resume \"" + (StateService.LocalInstallPath ?? "").TrimEnd('\\') + "\"");
        }
    }
}
