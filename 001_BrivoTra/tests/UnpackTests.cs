/*
 * Tests the unpacking of a split client archive and a guarded stream read. The first test builds a
 * real multi-segment zip with DotNetZip and renames its segments to numbered parts of a "client"
 * container. It adds a part-00 instruction list and then checks that one StartDecompression call
 * extracts every entry, applies the instructions and deletes the container's parts. The second
 * test checks that ReadExact on a too-short file throws rather than blocking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivoTra.Classes;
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
                zip.AddEntry("talmeniaDWLtempDirFixgit/objects/o.txt", "deep");
                zip.MaxOutputSegmentSize = 65536;
                zip.Save(Path.Combine(folder, "made.zip"));
                // The count includes the final .zip as well as every .zNN segment.
                segments = zip.NumberOfSegmentsForMostRecentSave;
            }
            // The last segment (.zip) is part 01, segment .z0N is part N+1.
            File.Move(Path.Combine(folder, "made.zip"), Path.Combine(folder, "client_01.ga"));
            // With 4 segments: made.z01 becomes client_02, made.z02 becomes client_03 and made.z03
            // becomes client_04, while made.zip was already moved to client_01.
            for (int i = 1; i < segments; i++)
            {
                File.Move(Path.Combine(folder, "made.z" + i.ToString("00")), Path.Combine(folder, "client_" + (i + 1).ToString("00") + ".ga"));
            }
            File.WriteAllLines(Path.Combine(folder, "client_00.ga"), new[] { "unz:" + segments, "fil:4", "addDir:logs", "ren:missing.txt|x.txt", "ren:a.txt|b.txt" });
            File.WriteAllText(Path.Combine(folder, "another_01.ga"), "not this container's");

            // Relative, as the unpacker rebuilds folder paths from their names, which drops the
            // leading "/" of an absolute path on Linux.
            DotNetZip_UnzipDirectory unzip = new DotNetZip_UnzipDirectory(Path.GetRelativePath(Environment.CurrentDirectory, folder), "client");
            Dictionary<string, int> sizes = new Dictionary<string, int>();
            int completed = 0;
            unzip.OnFileExtracted += (file, size) => sizes[file] = size;
            unzip.OnExtractedComplete += () => completed++;
            // The assertions follow directly, so the test relies on the whole extraction, events
            // included, being finished when this call returns.
            unzip.StartDecompression();

            Assert.True(segments > 2);
            Assert.Equal(4, unzip.GetFilesNumInClient());
            // The file event fired once for each of the four entries, and the completion event
            // fired exactly once.
            Assert.Equal((4, 1), (sizes.Count, completed));
            // Event keys are archive entry names with "/" separators, not disk paths.
            Assert.Equal(200000, sizes["data/big.bin"]);
            Assert.Equal("moved", File.ReadAllText(Path.Combine(folder, "b.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(folder, ".git", "objects", "o.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "another_01.ga")));
            Assert.Equal(big, File.ReadAllBytes(Path.Combine(folder, "data", "big.bin")));
            Assert.Equal("placeholder", File.ReadAllText(Path.Combine(folder, "c.cfg")));
            Assert.True(Directory.Exists(Path.Combine(folder, "logs")));
            Assert.Empty(Directory.GetFiles(folder, "client*"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TruncatedVolumeEndsTheReadInsteadOfHanging()
        {
            // GASystem's constructor shows a message box, which does not load here.
            GASystem system = (GASystem)RuntimeHelpers.GetUninitializedObject(typeof(GASystem));
            string file = Path.GetTempFileName();
            // The file has 10 bytes but the read asks for 20, so the stream ends partway through.
            File.WriteAllBytes(file, new byte[10]);
            FileStream stream = new FileStream(file, FileMode.Open);
            byte[] buffer = new byte[20];

            // Running the read on a task turns a hang into a failed Wait instead of a test that
            // never returns; Record.Exception captures what ReadExact throws.
            Task<Exception> read = Task.Run(() => Record.Exception(() => system.ReadExact(ref stream, ref buffer, 20)));

            Assert.True(read.Wait(10000));
            Assert.IsType<EndOfStreamException>(read.Result);
            stream.Close();
            File.Delete(file);
        }
    }
}
