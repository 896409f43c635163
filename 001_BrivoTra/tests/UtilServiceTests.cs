/*
 * Tests UtilService's helpers: percent and milestone arithmetic, needed disk space, file length
 * and free space, MD5 text, machine lookups and the resume shortcut. Several tests set static
 * StateService fields first, so each result depends on the values set just before it.
 */
using System;
using System.IO;
using BrivoTra.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrivoTra.Tests
{
    public class UtilServiceTests
    {
        [Fact]
        public void PercentIsWholeAndZeroWithoutTotal()
        {
            // 1 of 3 is 33.3 percent; the result is truncated to a whole number.
            Assert.Equal(33, UtilService.CalculatePercent(1, 3));
            // Both values exceed int's range, so the calculation must work in long.
            Assert.Equal(100, UtilService.CalculatePercent(5000000000L, 5000000000L));
            // A total of zero gives 0 instead of a division error.
            Assert.Equal(0, UtilService.CalculatePercent(10, 0));
        }

        [Fact]
        public void MilestonesStepAboveTheValue()
        {
            StateService.TrackingDownloadProgress = 10;
            StateService.TrackingInstallProgress = 50;
            // The next milestone is the next multiple of the step strictly above the value: 0
            // gives 10, 20 gives 30 rather than 20, and 29 gives 30. With an install step of 50,
            // 100 gives 150.
            Assert.Equal(10, UtilService.GetNextDownloadProgress(0));
            Assert.Equal(30, UtilService.GetNextDownloadProgress(20));
            Assert.Equal(30, UtilService.GetNextDownloadProgress(29));
            Assert.Equal(150, UtilService.GetNextInstallProgress(100));
        }

        [Fact]
        public void NeededSpaceTakesServerSizesOnceKnown()
        {
            StateService.ClientContainer.ContainerDownloadSize = 1000;
            StateService.ClientContainer.ClientInstallSize = 500;
            StateService.TotalRemoteContainerLength = 0;
            // While the server size is unknown (0), the configured download size is used: 1000 +
            // 500 = 1500. Once it is 1200, it replaces that size: 1200 + 500 = 1700.
            Assert.Equal(1500UL, UtilService.CalculateNeededSpace());
            StateService.TotalRemoteContainerLength = 1200;
            Assert.Equal(1700UL, UtilService.CalculateNeededSpace());
            // Reset because the field is static and other tests read it.
            StateService.TotalRemoteContainerLength = 0;
        }

        [Fact]
        public void LocalLengthAndFreeSpaceOfAFolderNotYetMade()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1234]);
            Assert.Equal(1234, UtilService.GetLocalContentLength(file));
            File.Delete(file);
            // A file that no longer exists reports 0 rather than throwing.
            Assert.Equal(0, UtilService.GetLocalContentLength(file));
            // None of the last three folders exist, yet a positive free-space figure is still
            // expected.
            Assert.True(UtilService.GetFreeSpaceOfPathInBytes(Path.Combine(Path.GetTempPath(), "not", "made", "yet")) > 0);
        }

        [Fact]
        public void MD5IsTheHexDigest()
        {
            // Expected as 32 lowercase hex characters with no separators.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", UtilService.MD5("abc"));
        }

        [Fact]
        public void MachineLookupsAnswerWithoutWMIOrRegistry()
        {
            Assert.Equal(32, UtilService.GenerateHWID().Length);
            Assert.False(string.IsNullOrEmpty(UtilService.GetUUID()));
            Assert.False(string.IsNullOrEmpty(UtilService.GetGPU()));
            Assert.False(string.IsNullOrEmpty(UtilService.GetRAM()));
            Assert.Equal(4, UtilService.GetOSVersions().Length);
            Assert.False(string.IsNullOrEmpty(UtilService.GetDotNetVersion()));
            Assert.Equal(2, UtilService.GetCountryCode().Length);
        }

        [Fact]
        public void ResumeShortcutStartsThisProgramAgainInTheChosenFolder()
        {
            StateService.ResumeShortcutName = "BrivoTra resume test";
            StateService.LocalInstallPath = "/games/chosen";
            string shortcut = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\BrivoTra resume test.lnk";

            UtilService.CreateResumeDesktopShortcut();

            // WshShortcut.Save writes a shortcut as plain "Key=value" lines, so the file can be
            // read back as text.
            string[] lines = File.ReadAllLines(shortcut);
            Assert.Contains("TargetPath=" + UtilService.AssemblyPath, lines);
            // The chosen folder follows /resume in quotes, so a path with spaces stays one
            // argument.
            Assert.Contains("Arguments=/resume \"/games/chosen\"", lines);
            Assert.False(UtilService.IsResume());
            ShortcutService.DeleteResumeDesktopShortcut();
            Assert.False(File.Exists(shortcut));
        }
    }
}
