using System;
using System.IO;
using Ionic.Zip;
using Xunit;

namespace BrivoTra.Tests
{
    public class UnpackTests
    {
        [Fact]
        public void SplitArchiveIsUnpackedSettingsAppliedAndPartsRemoved()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            byte[] big = new byte[200000];
            new Random(3).NextBytes(big);
            int segments;
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("a.txt", "moved");
                zip.AddEntry("data/big.bin", big);
                zip.AddEntry("c.cfg.talmeniaDWLtempFileEnding", "placeholder");
                zip.MaxOutputSegmentSize = 65536;
                zip.Save(Path.Combine(folder, "made.zip"));
                segments = zip.NumberOfSegmentsForMostRecentSave;
            }
            // The last segment (.zip) is part 01, segment .z0N is part N+1.
            File.Move(Path.Combine(folder, "made.zip"), Path.Combine(folder, "client_01.ga"));
            for (int i = 1; i < segments; i++)
            {
                File.Move(Path.Combine(folder, "made.z" + i.ToString("00")), Path.Combine(folder, "client_" + (i + 1).ToString("00") + ".ga"));
            }
            File.WriteAllLines(Path.Combine(folder, "client_00.ga"), new[] { "unz:" + segments, "fil:3", "addDir:logs", "ren:a.txt|b.txt" });

            DotNetZip_UnzipDirectory unzip = new DotNetZip_UnzipDirectory(folder, "client");
            int extracted = 0, completed = 0;
            unzip.OnFileExtracted += (file, size) => extracted++;
            unzip.OnExtractedComplete += () => completed++;
            unzip.StartDecompression();

            Assert.True(segments > 2);
            Assert.Equal(3, unzip.GetFilesNumInClient());
            Assert.Equal((3, 1), (extracted, completed));
            Assert.Equal("moved", File.ReadAllText(Path.Combine(folder, "b.txt")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(folder, "data", "big.bin")));
            Assert.Equal("placeholder", File.ReadAllText(Path.Combine(folder, "c.cfg")));
            Assert.True(Directory.Exists(Path.Combine(folder, "logs")));
            Assert.Empty(Directory.GetFiles(folder, "client*"));
            Directory.Delete(folder, true);
        }
    }
}
