/*
 * Reads and writes values under per-game keys in HKEY_LOCAL_MACHINE, formed by appending
 * StateService.GameKey to a software or uninstall root path. GetRootKey opens such a key for
 * writing, or creates it, and the other members use it to read the cached install path, write
 * string values or delete the game's key.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace BrivoTra.Services
{
    public static class RegistryService
    {
        internal static string SoftwareRootKey = @"Software\talmenia\Downloader\";
        internal static string UninstallRootKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private static string InstallPath;

        internal static string GetInstallPath()
        {
            // Read once and cached. A missing value leaves the cache null, so the key is read
            // again on the next call, and the uninstall key is created if it is absent.
            if (InstallPath == null)
            {
                RegistryKey uninstallKey = GetRootKey(UninstallRootKey);
                InstallPath = (string)uninstallKey.GetValue("LocalInstallPath");
                uninstallKey.Close();
            }

            return InstallPath;
        }

        private static RegistryKey GetRootKey(string RootKey)
        {
            // Opens the key writable and creates it if missing; the caller owns the returned key
            // and must close it.
            RegistryKey LauncherRegistryKey = Registry.LocalMachine.OpenSubKey(RootKey + StateService.GameKey, true);
            if (LauncherRegistryKey == null)
            {
                LauncherRegistryKey = Registry.LocalMachine.CreateSubKey(RootKey + StateService.GameKey);
            }

            return LauncherRegistryKey;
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

        internal static void Cleanup(string RootKey)
        {
            // DeleteSubKey with true throws when the game key is missing or has subkeys of its
            // own. That case, and a missing root, is logged at low level and otherwise ignored.
            RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey(RootKey, true);
            try
            {
                uninstallKey.DeleteSubKey(StateService.GameKey, true);
                uninstallKey.Close();
            }
            catch (Exception error)
            {
                TrackingService.Exception(error, "deleteRegKey", "low", "");
            }
            uninstallKey?.Close();
        }

        internal static void Cleanup()
        {
            Cleanup(RegistryService.UninstallRootKey);
        }

        /// <summary>
        /// Writes each pair as a string value, creating the key if needed; a repeated name keeps
        /// its last value.
        /// </summary>
        internal static void SetKeyValues(string RootKey, List<KeyValuePair<string, string>> KeyValues)
        {
            RegistryKey key = GetRootKey(RootKey);
            foreach (KeyValuePair<string, string> KVP in KeyValues)
            {
                key.SetValue(KVP.Key, KVP.Value);
            }
            key.Close();
        }

    }
}
