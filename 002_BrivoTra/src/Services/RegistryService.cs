/*
 * Reads and writes per-game keys under HKEY_LOCAL_MACHINE, each named by appending
 * StateService.GameKey to a root path: the program's software key or the Windows uninstall
 * entries. GetInstallPath reads LocalInstallPath from the uninstall key and caches it in a static
 * field. SetKeyValues writes string pairs, and Cleanup deletes the game's uninstall subkey.
 * Opening keys for writing under HKEY_LOCAL_MACHINE normally needs administrator rights.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrivoTra.Services
{
    /// <summary>
    /// Defining named registry operations within a registry folder
    /// </summary>
    public static class RegistryService
    {

        //Registry root keys
        internal static string SoftwareRootKey = "Software\\talmenia\\Downloader\\";
        internal static string UninstallRootKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// null means "not read yet". If the registry has no value, the field stays null and every
        /// call repeats the lookup.
        /// </summary>
        private static string InstallPath = null;

        internal static string GetInstallPath()
        {
            if (InstallPath == null)
            {
                //Get InstallPath from registry
                RegistryKey hUninstall = GetRootKey(UninstallRootKey);
                // The cast gives null when the value is absent and throws InvalidCastException
                // when the value is not a string.
                InstallPath = (string)hUninstall.GetValue("LocalInstallPath");
                hUninstall.Close();
            }
            return InstallPath;
        }

        /// <summary>
        /// Opens the key writable, or creates it, so callers always receive a key. As a result,
        /// even the read in GetInstallPath creates an empty uninstall entry when none exists.
        /// </summary>
        private static RegistryKey GetRootKey(string RootKey)
        {         
            return Registry.LocalMachine.OpenSubKey(RootKey + StateService.GameKey, true) ??
            Registry.LocalMachine.CreateSubKey(RootKey + StateService.GameKey);
        }

        private static RegistryKey GetRootKey()
        {
            return GetSoftwareRootKey();
        }

        private static RegistryKey GetUninstallRootKey()
        {
            return GetRootKey(UninstallRootKey);
        }

        private static RegistryKey GetSoftwareRootKey()
        {
            return GetRootKey(SoftwareRootKey);
        }

        /// <summary>
        /// A missing root key makes registryKey null, and the resulting exception is caught. The
        /// final ?.Close() runs on every path and closes the key again after success, which
        /// RegistryKey tolerates.
        /// </summary>
        internal static void Cleanup(string RootKey)
        {
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(RootKey, true);
            try
            {
                // DeleteSubKey with true throws when the key is absent or still has child subkeys.
                // In both cases the catch means nothing is deleted.
                registryKey.DeleteSubKey(StateService.GameKey, true);
                registryKey.Close();
            }

            catch (Exception) { }
            registryKey?.Close();
        }
        internal static void Cleanup()
        {
            Cleanup(RegistryService.UninstallRootKey);
        }

        /// <summary>
        /// Each pair is stored as a string value, replacing any value of the same name. An empty
        /// list still opens the key and may create it.
        /// </summary>
        internal static void SetKeyValues(string RootKey, List<KeyValuePair<string, string>> KeyValues)
        {
            RegistryKey hDownloader = GetRootKey(RootKey);

            foreach (var kvp in KeyValues)
            {
                hDownloader.SetValue(kvp.Key, kvp.Value);
            }
            hDownloader.Close();
        }
    }
}
