/*
 * Holds the downloader's process-wide settings and progress as static fields that other services
 * read and write directly, with no locking or change notification. Layout settings are
 * ControlInfos and ImageFile instances. Install and shortcut settings are strings used by
 * PathSelectorServive and ShortcutService. The byte counters and account identifiers feed
 * TrackingService's calls. PreReqs pairs a prerequisite executable path with its command-line
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BrivoTra.Classes.XMLObjects;

namespace BrivoTra.Services
{
    public static partial class StateService
    {

        /// <summary>
        /// Only code in this assembly can set it. When it is null, GetDefaultPath uses
        /// DefaultInstallPath alone.
        /// </summary>
        public static String DefaultInstallParentPath { get;  internal set; }
        internal static String XMLURL = "http://client.downloader.example/config/{0}.xml";
        internal static String GameKey = null;
        internal static String RandDUID;
		internal static String GameName;
        /// <summary>
        /// Most tracking calls send this and GameAccountId, cast to Double.
        /// </summary>
        internal static Int64 AccountId = 0;
        internal static Int64 GameAccountId = 0;
        internal static String GameVersion = "";
        internal static Boolean CreateDebugFile = false;
        internal static Int32 MaxDownloadThreads = 0;

        internal static String DefaultInstallPath;
        internal static ControlInfos PathSelectorInfo = null;
        internal static ControlInfos ImageSliderInfo = null;
        internal static ControlInfos AbortButtonInfo = null;
        internal static ControlInfos NextButtonInfo = null;
        internal static Int32 LinksStartXOffset = 0;

        internal static ControlInfos ProgressGridInfo = null;
        internal static ControlInfos GameSetupGridInfo = null;
        internal static ControlInfos PauseButtonInfo = null;
        internal static ControlInfos ResumeButtonInfo = null;

        internal static MainWindow MainWindow;
        internal static ImageFile MainBackgroundImage;
        internal static ImageFile ProgressBarBackImage;
        internal static ImageFile ProgressBarFillImage;
        internal static Double ProgressBarWidthPerPercent;

        internal static ControlInfos PausePromptGridInfo = null;
        internal static ImageFile PausePromptBackgroundImage;

        internal static ControlInfos SystemInformation = null;
        internal static ControlInfos LinkMenu = null;

        internal static ControlInfos BrangindAndVersionInfo = null;
        internal static String DefaultDesign = "Bright";
		internal static Boolean ShowGameRequiresAdmin = false;
        /// <summary>
        /// Reported as fromresume when the session starts.
        /// </summary>
        internal static Boolean CanResume = false;

        internal static String LocalInstallPath;

        /// <summary>
        /// Name of the desktop shortcut that DeleteResumeDesktopShortcut removes, without the .lnk
        /// extension.
        /// </summary>
        internal static String ResumeShortcutName;
        /// <summary>
        /// ShortcutService treats an empty name or target as a request to create no shortcut.
        /// </summary>
        internal static String CreateShortcutName;
        internal static String CreateShortcutTarget;
        internal static String RunOnComplete;
        internal static Int64 TotalRemoteContainerLength = 0;
        internal static Int64 TotalBytesNeedToDownload = 0;
        internal static Int64 DownloadedBytes = 0;
        internal static Int64 RemainingBytesToDownload = 0;
        public static String GAContainerPrefix;
        internal static Boolean CreateDesktopShortcut = true;
        internal static Boolean CreateStartMenuShortcut = true;
        internal static Boolean LaunchGameAfterInstall = true;
        /// <summary>
        /// ShortcutService puts GameName in front of this name before creating the uninstall
        /// shortcut.
        /// </summary>
        internal static String CreateUninstallShortcutName = "uninstall";
        internal static String CreateUninstallShortcutTarget = "Uninstaller.exe";
        internal static List<PreReqs> Prerequisites = new List<PreReqs>();
        //Website on Complete
        internal static String WebsiteOnComplete;

        /// <summary>
        /// Within TrackingService, only Exception checks this flag.
        /// </summary>
        internal static Boolean TrackingEnabled = false;
        internal static String TrackingURL;
        /// <summary>
        /// GET sends each call as a query string on TrackingURL. Any other value sends it as a
        /// form-encoded POST body.
        /// </summary>
        internal static TrackingHTTPMethod TrackingHTTPMethod;
        
        // Tracking
        internal static Int32 TrackingDownloadProgress;
        internal static Int32 TrackingInstallProgress;
        /// <summary>
        /// Each pair is appended to the SessionStart call after the built-in values.
        /// </summary>
        internal static Dictionary<String,String> TrackingCustomValues = new Dictionary<string,string>();

        internal static String CDNNodeIP = "";

        /// <summary>
        /// Reported as iscomplete when the session ends.
        /// </summary>
        internal static Boolean Finished = false;
        internal static Int64 AlreadyDownloadedBytes = 0;
        
        internal static ClientContainer ClientContainer = new ClientContainer();
        internal static List<String> FilePaths = new List<String>();
        internal static List<String> ProcessNames = new List<String>();

        internal static String AppName, AppVersion, AppUrl, HelpUrl, AppPublisher, AppDisplayIcon,
                               AppPublisherUrl, AppCopyright, AppStartmenuGroup;
    }

    public class PreReqs
    {
        private String _sFilePath = "";
        private String _sParams = "";

        /// <summary>
        /// Both values are fixed at construction and exposed only through read-only properties.
        /// </summary>
        public PreReqs(String nFilePath, String sParams)
        {
            _sFilePath = nFilePath;
            _sParams = sParams;
        }

        public String GetFilePath
        {
            get
            {
                return _sFilePath;
            }
        }

        public String GetFileParams
        {
            get 
            {
                return _sParams;
            }
        }
    }
}
