using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;

namespace BrivoTra.Services
{
    /// <summary>
    /// Helpers both programs use: the program file, placeholders' machine values, hashes and
    /// layout text. The uninstaller compiles this file too; each program adds its own members in a
    /// partial file of its folder.
    /// </summary>
    public static partial class UtilService
    {
        private const string Unknown = "unknown";
        private static string HWID;

        /// <summary>
        /// Full path of the running program file, whose tail carries the payload.
        /// </summary>
        internal static string AssemblyPath
        {
            get { return Assembly.GetExecutingAssembly().Location; }
        }

        /// <summary>
        /// Reads a configuration margin such as "10,20,0,0".
        /// </summary>
        internal static Thickness ConvertToThickness(string margin)
        {
            return (Thickness)new ThicknessConverter().ConvertFromInvariantString(margin);
        }

        /// <summary>
        /// Lower-case hex MD5 digest of the text's UTF-8 bytes.
        /// </summary>
        internal static string MD5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The next tracking milestone above a download percent, in steps of TrackDownloadProgress.
        /// </summary>
        internal static int GetNextDownloadProgress(int percent)
        {
            return (percent / StateService.TrackingDownloadProgress + 1) * StateService.TrackingDownloadProgress;
        }

        /// <summary>
        /// The next tracking milestone above an extracted file count, in steps of
        /// TrackInstallProgress.
        /// </summary>
        internal static int GetNextInstallProgress(int filecount)
        {
            return (filecount / StateService.TrackingInstallProgress + 1) * StateService.TrackingInstallProgress;
        }

        /// <summary>
        /// A hash of processor, board UUID and machine name, worked out once per process.
        /// </summary>
        internal static string GenerateHWID()
        {
            if (HWID == null)
            {
                HWID = MD5(GetCPU() + "|" + GetUUID() + "|" + Environment.MachineName);
            }
            return HWID;
        }

        internal static string GetUUID()
        {
            return QueryWMI("Win32_ComputerSystemProduct", "UUID");
        }

        internal static string GetCPU()
        {
            return QueryWMI("Win32_Processor", "Name");
        }

        internal static string GetGPU()
        {
            return QueryWMI("Win32_VideoController", "Name");
        }

        /// <summary>
        /// Installed memory in bytes.
        /// </summary>
        internal static string GetRAM()
        {
            return QueryWMI("Win32_ComputerSystem", "TotalPhysicalMemory");
        }

        /// <summary>
        /// Operating system, version, bitness and full name.
        /// </summary>
        internal static string[] GetOSVersions()
        {
            string fullName = QueryWMI("Win32_OperatingSystem", "Caption");
            return new string[]
            {
                Environment.OSVersion.Platform.ToString(),
                Environment.OSVersion.Version.ToString(),
                Environment.Is64BitOperatingSystem ? "64" : "32",
                fullName == Unknown ? Environment.OSVersion.VersionString : fullName
            };
        }

        /// <summary>
        /// Two-letter code of the user's language, as the XML load errors are keyed.
        /// </summary>
        internal static string GetCountryCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// Start-menu folder of the game's shortcuts: StartMenu\AppPublisher\GameName.
        /// </summary>
        internal static string GetStartMenuSubFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), StateService.AppPublisher, StateService.GameName);
        }

        /// <summary>
        /// True when the program was started by the resume shortcut; the folder given after
        /// "/resume" becomes the install folder, so the download goes on where it stopped.
        /// </summary>
        internal static bool IsResume()
        {
            string[] args = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(args, "/resume");
            if (i < 0)
            {
                return false;
            }
            if (i + 1 < args.Length)
            {
                StateService.LocalInstallPath = args[i + 1];
            }
            return true;
        }

        /// <summary>
        /// First value of a WMI property, or "unknown" where the machine has no WMI or no value.
        /// </summary>
        private static string QueryWMI(string wmiClass, string property)
        {
            try
            {
                return _QueryWMI(wmiClass, property) ?? Unknown;
            }
            catch (Exception)
            {
                return Unknown;
            }
        }

        // Kept apart so that a machine without System.Management fails inside QueryWMI's try.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string _QueryWMI(string wmiClass, string property)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    return Convert.ToString(item[property], CultureInfo.InvariantCulture);
                }
            }
            return null;
        }
    }
}
