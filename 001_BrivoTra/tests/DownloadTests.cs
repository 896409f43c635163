/*
 * Exercises DownloadService.CollectContentLengths and ResumableDownloader against a LocalServer
 * that serves 300000 seeded random bytes. The cases are a whole download, resuming a partial file
 * by a Range header, recovering when the stream ends early, starting over when the server ignores
 * the range, sizing a part that was never sized, and a fatal error for an unreachable host. Each
 * test gets a fresh server, a fresh temporary install folder and a single queued part,
 * client_01.ga, numbered 1.
 */
using System;
using System.IO;
using System.Linq;
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;
using Xunit;

namespace BrivoTra.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public DownloadTests()
        {
            server.Body = new byte[300000];
            // A fixed seed gives the same body on every run, so a file mismatch points at the
            // download rather than the data.
            new Random(7).NextBytes(server.Body);
            ResourceService.ClientContainerParts.Clear();
            ResourceService.AddContainerPart(server.Url + "client_01.ga", "1", "client");
            StateService.LocalInstallPath = folder;
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        private XO_ContainerPart Part
        {
            get { return ResourceService.ClientContainerParts[0]; }
        }

        [Fact]
        public void PartIsSizedByTheServerAndDownloadedWhole()
        {
            DownloadService.CollectContentLengths(true);
            // Sizing is done with a HEAD request. With no local file the part starts at 0 bytes,
            // so all 300000 bytes are still to download.
            Assert.Equal("HEAD", server.Next().Method);
            Assert.Equal(300000, Part.RemoteContentLength);
            Assert.Equal(300000, StateService.TotalBytesNeedToDownload);
            Assert.Equal(0, Part.LocalContentLength);

            int completed = 0;
            long reported = 0;
            ResumableDownloader downloader = new ResumableDownloader(Part);
            downloader.OnComplete += part => completed++;
            // Summing the bytes of every progress event must give exactly the body length, after
            // exactly one completion event.
            downloader.OnProgress += (part, bytes, percent, left, speed) => reported += bytes;
            downloader.Download();

            Assert.Equal(1, completed);
            Assert.Equal(300000, reported);
            Assert.Equal(server.Body, File.ReadAllBytes(Part.LocalPath));
        }

        [Fact]
        public void PartialPartIsResumedFromItsLength()
        {
            // The first 100000 bytes are written as if an earlier run had stopped there, so they
            // count as already downloaded and only the rest should be asked for.
            File.WriteAllBytes(folder + "\\client_01.ga", server.Body.Take(100000).ToArray());
            DownloadService.CollectContentLengths(true);
            Assert.Equal(100000, Part.LocalContentLength);
            Assert.Equal(100000, StateService.DownloadedBytes);
            // Discards the HEAD request, so that the next one taken is the download's GET.
            server.Next();

            new ResumableDownloader(Part).Download();

            Assert.Equal("bytes=100000-", server.Next().Range);
            Assert.Equal(server.Body, File.ReadAllBytes(Part.LocalPath));
        }

        [Fact]
        public async System.Threading.Tasks.Task StreamEndingEarlyIsReportedAsNotFatalAndResumed()
        {
            // The first GET ends after 100000 bytes with no length sent. The downloader must
            // report this as not fatal and then ask again from byte 100000.
            server.CutAfter = 100000;
            DownloadService.CollectContentLengths(true);
            server.Next();
            bool? fatal = null;
            ResumableDownloader downloader = new ResumableDownloader(Part);
            downloader.OnError += (error, isFatal, e, part) => fatal = isFatal;
            System.Threading.Tasks.Task download = System.Threading.Tasks.Task.Run(() => downloader.Download());

            // The download runs on a task and must end within 30 seconds; WhenAny returning the
            // download task rather than the delay proves it did.
            Assert.Same(download, await System.Threading.Tasks.Task.WhenAny(download, System.Threading.Tasks.Task.Delay(30000)));
            Assert.False(fatal);
            // Skips the cut GET; the request after it is the resume.
            server.Next();
            Assert.Equal("bytes=100000-", server.Next().Range);
            Assert.Equal(server.Body, File.ReadAllBytes(Part.LocalPath));
        }

        [Fact]
        public void PartialPartIsReplacedWhenTheServerIgnoresTheRange()
        {
            File.WriteAllBytes(folder + "\\client_01.ga", server.Body.Take(100000).ToArray());
            // The server answers the ranged GET with 200 and the whole body. The 100000-byte file
            // must then be replaced, not appended to, since appending would give 400000 bytes.
            // Exactly one HEAD and one GET may reach the server.
            server.IgnoresRange = true;
            DownloadService.CollectContentLengths(true);

            new ResumableDownloader(Part).Download();

            Assert.Equal(server.Body, File.ReadAllBytes(Part.LocalPath));
            Assert.Equal(new[] { "HEAD", "GET" }, server.Requests.Select(r => r.Method));
        }

        [Fact]
        public async System.Threading.Tasks.Task PartWithoutKnownSizeIsSizedBeforeItsDownload()
        {
            // CollectContentLengths is not run here, so LocalPath is set by hand and
            // RemoteContentLength stays 0. The downloader must learn the 300000 bytes itself
            // before fetching.
            Part.LocalPath = folder + "/client_01.ga";
            System.Threading.Tasks.Task download = System.Threading.Tasks.Task.Run(() => new ResumableDownloader(Part).Download());

            Assert.Same(download, await System.Threading.Tasks.Task.WhenAny(download, System.Threading.Tasks.Task.Delay(30000)));
            Assert.Equal(300000, Part.RemoteContentLength);
            Assert.Equal(server.Body, File.ReadAllBytes(Part.LocalPath));
        }

        [Fact]
        public void UnreachableServerIsReportedAsFatal()
        {
            ResourceService.ClientContainerParts.Clear();
            // FreePort hands back a port it has just released, so nothing listens there and the
            // connection fails.
            ResourceService.AddContainerPart("http://127.0.0.1:" + LocalServer.FreePort() + "/client_01.ga", "1", "client");
            Part.LocalPath = folder + "/client_01.ga";
            bool? fatal = null;
            ResumableDownloader downloader = new ResumableDownloader(Part);
            downloader.OnError += (error, isFatal, e, part) => fatal = isFatal;

            downloader.Download();

            // A failed connection counts as fatal, and no local file may be left behind.
            Assert.True(fatal);
            Assert.False(File.Exists(Part.LocalPath));
        }
    }
}
