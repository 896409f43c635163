/*
 * Works out the default install folder and checks whether a chosen folder has room for the
 * download. Both methods read the shared settings in StateService. ValidatePath first has
 * DownloadService gather content lengths, then compares UtilService's total needed space with the
 * free space on the chosen drive.
 */
using System;
using System.Linq;
using System.IO;

namespace BrivoTra.Services
{
    class PathSelectorServive
    {
        public static string GetDefaultPath()
        {
            // When a parent path is set it is joined in front. Path.Combine returns the second
            // part alone if DefaultInstallPath is itself rooted.
            String DefaultPath = StateService.DefaultInstallParentPath != null ?
                                 Path.Combine(StateService.DefaultInstallParentPath, StateService.DefaultInstallPath) : 
                                 StateService.DefaultInstallPath;

            // A leading backslash means a path relative to the system drive. With the system
            // folder on C:, the path \Games\X becomes C:\Games\X.
            if (DefaultPath.StartsWith("\\"))
            {
                return Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\') + DefaultPath;
            }
            else if(DefaultPath.Contains(":\\"))
            {
                // A drive-qualified path such as D:\Games is used as it is.
                return DefaultPath;
            }
            else
            {
                // Any other value is treated as a bare folder name and placed in a publisher-named
                // subfolder of the 32-bit Program Files folder.
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\" + StateService.AppPublisher + "\\" + DefaultPath;
            }
        }

        public static Boolean ValidatePath(String sPath)
        {
            if (sPath == null || sPath.Equals(""))
            {
                return false;
            }
            else
            {
                try
                {
					DownloadService.CollectContentLengths(false);
                    UInt64 neededSpace = UtilService.CalculateNeededSpace();

					UInt64 fspace = UtilService.GetFreeSpaceOfPathInBytes(sPath);
					// Free space exactly equal to the needed space still passes.
					if(neededSpace > fspace) {
						return false;
					}
					return true;
                }
                catch(Exception ex) {
                    // Any failure, such as an unreadable drive or an error while collecting
                    // lengths, is logged and reported, and the path is then treated as invalid.
                    Tracking.writeErrorLog(ex.Message);
                    Tracking.writeErrorLog(ex.Source);
                    Tracking.writeErrorLog(ex.StackTrace);
                    TrackingService.Exception(ex, "installPathValidationFail", "low");
                    return false;
                }
            }
        }
    }
}
