using System.Collections.Generic;

namespace BrivoTra.Services
{
    /// <summary>
    /// The uninstaller's own settings, beside the shared ones.
    /// </summary>
    public static partial class StateService
    {
        internal static ControlInfos DialogUninstall = null;
        internal static UninstallWindow UninstallWindow;
        /// <summary>
        /// Folders RemoveGame keeps: the folder as path, the folder it is relative to as params
        /// (the install folder when empty).
        /// </summary>
        internal static List<PreReqs> UninstallExcludes = new List<PreReqs>();
    }
}
