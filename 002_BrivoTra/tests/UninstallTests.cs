/*
 * Tests the uninstaller against the downloader. The extern alias loads the downloader's assembly
 * beside the uninstaller's, because both define BrivoTra.Services types with the same names. That
 * lets one test make shortcuts with downloader code and remove them with uninstaller code. Other
 * tests cover file removal with excluded folders, the compiled startup window, the tracking
 * request and loading the shared configuration. Shared static state is set through reflection
 * where the registry or private fields would otherwise supply it.
 */
extern alias Downloader;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using BrivoTra.Services;
using Xunit;
using Installer = Downloader::BrivoTra.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoTra.Tests
{
    public class UninstallTests
    {
        // RegistryService keeps the install path it read from the registry, which Linux lacks.
        private static void SetInstallPath(string path)
        {
            // If the field name no longer matches, GetField returns null and SetValue throws a
            // NullReferenceException.
            typeof(RegistryService).GetField("InstallPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, path);
        }

        private static string MakeGame(string root)
        {
            string install = Path.Combine(root, "Game");
            // Each file's content is its own relative name, giving five files in four subfolders
            // and the install root.
            foreach (string file in new[] { "game.exe", "data/x.bin", "saves/a.sav", "screenshots/s.png", "logs/l.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(install, file)));
                File.WriteAllText(Path.Combine(install, file), file);
            }
            return install;
        }

        [Fact]
        public void RemoveGameReportsItsFilesAndKeepsExcludedFoldersAndScreenshotsWhenAsked()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string install = MakeGame(root);
            SetInstallPath(install);
            StateService.UninstallExcludes.Clear();
            // Empty params make "saves" relative to the install folder; "logs" names the same base
            // explicitly.
            StateService.UninstallExcludes.Add(new PreReqs("saves", ""));
            StateService.UninstallExcludes.Add(new PreReqs("logs", install));

            List<string> reports = new List<string>();
            UninstallService.FileCountReported = count => reports.Add("count " + count);
            UninstallService.FileRemoved = (percent, name) => reports.Add(percent + "% " + name);

            // With saves, logs and screenshots kept, only game.exe and data/x.bin remain to
            // delete. That gives a count of 2 and percents of 1*100/2 = 50 and 2*100/2 = 100. A
            // folder's files are listed before its subfolders, so game.exe comes first.
            UninstallService.RemoveGame(true);

            Assert.Equal(new[] { "count 2", "50% game.exe", "100% x.bin" }, reports);
            // Cleared so later calls do not append to this test's list.
            UninstallService.FileCountReported = null;
            UninstallService.FileRemoved = null;
            // data was emptied and removed; the install folder stays because kept folders remain
            // in it.
            Assert.Equal(new[] { "logs", "saves", "screenshots" }, Array.ConvertAll(Directory.GetFileSystemEntries(install), Path.GetFileName).OrderBy(n => n));
            Assert.True(File.Exists(Path.Combine(install, "saves", "a.sav")));

            StateService.UninstallExcludes.Clear();
            // Nothing is kept now, so the install folder itself is removed after its content.
            UninstallService.RemoveGame(false);

            Assert.False(Directory.Exists(install));
            Directory.Delete(root, true);
        }

        [Fact]
        public void StartupWindowIsCompiledWhereAppXamlLooksForIt()
        {
            // Walks up from the test output folder to the uninstaller's src folder and reads the
            // window App.xaml starts with.
            string startup = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "App.xaml")).Root.Attribute("StartupUri").Value;
            using ResourceReader reader = new ResourceReader(typeof(UninstallService).Assembly.GetManifestResourceStream("Uninstaller.g.resources"));

            // Compiled XAML is stored as .baml under a lowercase resource key, so the startup name
            // is converted the same way before the lookup.
            Assert.Contains(Path.ChangeExtension(startup, ".baml").ToLowerInvariant(), reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }

        [Fact]
        public void ShortcutHelpersRemoveWhatTheDownloaderMade()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\";
            // The same values go into both assemblies' StateService, so downloader and uninstaller
            // compute the same shortcut paths.
            foreach (Action<string, string> set in new Action<string, string>[]
            {
                (name, value) => typeof(Installer.StateService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value),
                (name, value) => typeof(StateService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value)
            })
            {
                set("CreateShortcutName", "BrivoTra test game");
                set("CreateShortcutTarget", "game.exe");
                set("ResumeShortcutName", "BrivoTra test resume");
                set("AppPublisher", root);
                set("GameName", "Game");
                set("LocalInstallPath", Path.Combine(root, "install"));
            }
            Installer.ShortcutService.CreateDesktopShortcut();
            Installer.ShortcutService.CreateStartMenuShortcut();
            Installer.UtilService.CreateResumeDesktopShortcut();
            Assert.True(File.Exists(desktop + "BrivoTra test game.lnk"));
            Assert.True(File.Exists(desktop + "BrivoTra test resume.lnk"));
            Assert.True(File.Exists(Path.Combine(root, "Game", "BrivoTra test game.lnk")));

            UtilService.RemoveStartMenuShortcuts();
            UtilService.DeleteResumeDesktopShortcut();
            UtilService.DeleteDesktopShortcut();

            Assert.False(File.Exists(desktop + "BrivoTra test game.lnk"));
            Assert.False(File.Exists(desktop + "BrivoTra test resume.lnk"));
            // Removing the start-menu shortcuts deletes the whole Game folder, not just the
            // shortcut in it.
            Assert.False(Directory.Exists(Path.Combine(root, "Game")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void UninstallEventReachesTheTrackingServer()
        {
            using (LocalServer server = new LocalServer())
            {
                // Uninstall returns early unless tracking is enabled.
                StateService.TrackingEnabled = true;
                StateService.TrackingURL = server.Url;
                StateService.TrackingHTTPMethod = TrackingHTTPMethod.GET;
                StateService.GameKey = "key9";
                StateService.RandDUID = "ab12";

                TrackingService.Uninstall();

                // StartsWith is used because account fields follow these first parameters.
                Assert.StartsWith("?event=Uninstall&gk=key9&duid=ab12&", server.Next().Query);
            }
        }

        [Fact]
        public void ShippedConfigurationLoadsInTheUninstaller()
        {
            // The uninstaller reads the configuration file that ships with the downloader, five
            // levels up from its output folder.
            string configuration = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "001_BrivoTra", "src", "XMLOverride.xml");

            Assert.True(XMLService.Init(File.ReadAllText(configuration)));

            Assert.Equal("Example Game", StateService.GameName);
            // The confirmation text is expected to carry the configured game name.
            Assert.Equal("Do you want to remove Example Game with all its files and folders?", ResourceService.GetString("Uninstall"));
        }
    }
}
