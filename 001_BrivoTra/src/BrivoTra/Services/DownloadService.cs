/*
 * Downloads the client's container parts on several worker threads, tracks byte counts and timing
 * for progress, and starts extraction once every part is done. Init measures remote and local
 * sizes; it must run before Start, because Start compares the lengths Init collects. Start sorts
 * the parts by offset, marks finished ones complete, queues the rest and fills up to
 * MaxDownloadThreads workers. Each worker runs a ResumableDownloader whose progress, completion
 * and error events come back here. Each completion pulls the next queued part, and the last one
 * hands the install folder to a DotNetZip_UnzipDirectory whose events drive extraction progress.
 * The queue and completion counters are guarded by a lock on Completed, and byte totals are
 * updated with Interlocked adds.
 */
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace BrivoTra.Services
{
    public static class DownloadService
    {
        /// <summary>
        /// IsDownloading stays true from Start until the completion count reaches the part count;
        /// IsExtracting is cleared once every box reports done.
        /// </summary>
        internal static bool IsDownloading = false;
        internal static bool IsExtracting = false;
        private static double DownloadSpeed = 0;
        /// <summary>
        /// Counts distinct file names passed to Downloader_OnComplete and is compared with the part
        /// count to detect the end.
        /// </summary>
        private static int CompletedParts = 0;        
        private static int AFileCount = 0;
        private static int AFilesExtracted = 0;
        private static int AExtractPercent = 0;
        private static DateTime DownloadStarted;
        /// <summary>
        /// Bytes still to fetch and bytes fetched in this session. They are used only for the time
        /// estimate and leave out data that was already on disk at Init.
        /// </summary>
        private static long ActualNeededBytes = 0;
        private static long ActualDownloadedBytes = 0;
        private static TimeSpan ElapsedTime;
        private static TimeSpan EstimatedTime;
        private static long AExtractedSize = 0;
        private static List<GASystem> GAInstances = new List<GASystem>(32);
        /// <summary>
        /// Total file count reported by the unzipper; the extraction percent is taken against it.
        /// </summary>
        private static int AllFilesTogether = 0;
        /// <summary>
        /// Parts sorted by offset, and the queue of parts still to fetch. Once workers start, the
        /// queue is changed only while Completed is locked.
        /// </summary>
        private static List<XO_ContainerPart> OrderedContainerParts = new List<XO_ContainerPart>();
        private static List<XO_ContainerPart> ToDownloadContainerParts = new List<XO_ContainerPart>();
        /// <summary>
        /// Stays -1 until Start has queued its parts. Downloader_OnComplete uses that value to tell
        /// a part found finished in the first pass from one a worker finished.
        /// </summary>
        private static int CurrentDownloadThreads = -1; 


        /// <summary>
        /// Measures sizes before Start. Remaining bytes are the remote total minus what is already
        /// on disk; for example, 500 MB remote with 200 MB local leaves 300 MB.
        /// </summary>
        public static void Init(bool FromResume = false)
        {
            CollectContentLengths(true);
            StateService.RemainingBytesToDownload = StateService.TotalBytesNeedToDownload - StateService.DownloadedBytes;
            ActualNeededBytes = StateService.TotalBytesNeedToDownload - StateService.DownloadedBytes;
        }

        internal static void ShowError()
        {
            StateService.MainWindow.ShowError();
        }

        internal static void ShowCustomError(string sErrorMsg)
        {
            StateService.MainWindow.ShowCustomError(sErrorMsg, true);
        }
        internal static void Start()
        {
           
            // The start time anchors elapsed time, speed and the time estimate in the progress
            // handler.
            DownloadStarted = DateTime.Now;
            UtilService.CreateDirectoryRecursively(StateService.LocalInstallPath);
            if (StateService.TrackingEnabled)
            {
                TrackingService.DownloadStart();
            }
            IsDownloading = true;
            OrderedContainerParts = new List<XO_ContainerPart>(ResourceService.ClientContainerParts);
            // Sorting works on a copy, so ResourceService's list keeps its order.
            OrderedContainerParts.Sort((a, b) => a.Offset.CompareTo(b.Offset));
            foreach (XO_ContainerPart part in OrderedContainerParts)
            {
                if (!part.AlreadyExtracted)
                {
                    // Only names without ".ga" are checked in their nPath folder, and such a file
                    // that is present there counts as done whatever its size. Contains matches
                    // anywhere in the name, so a name such as x.gamedata also skips this check.
                    if (part.Filename.Contains(".ga") == false)
                    {
                        string _foldername = part.nPath.TrimEnd('\\');
                        string chkPath = StateService.LocalInstallPath + "\\" + _foldername + "\\" + part.Filename;

                        if (File.Exists(chkPath))
                        {
                            Downloader_OnComplete(part);
                            continue;
                        }
                    }
                    // Otherwise a part is done when its local size equals the remote size measured
                    // in Init; any other size, larger or smaller, puts it in the queue.
                    if (part.LocalContentLength == part.RemoteContentLength)
                    {
                        Downloader_OnComplete(part);
                        continue;
                    }
                    else
                    {
                        ToDownloadContainerParts.Add(part);
                    }
                }
            }
            CurrentDownloadThreads = 0;
            // Takes parts from the front of the queue for up to MaxDownloadThreads workers.
            // CurrentDownloadThreads rises once per pass, whether or not a part was taken. Each
            // pass takes the same lock as Downloader_OnComplete, so a worker that finishes early
            // cannot take the same part as this loop.
            for (int i = 0; i < StateService.MaxDownloadThreads; CurrentDownloadThreads++, i ++)
            {
                lock (Completed)
                {
                    if (ToDownloadContainerParts.Count > 0)
                    {
                        XO_ContainerPart part = ToDownloadContainerParts[0];
                        ToDownloadContainerParts.Remove(part);
                        SetupDownloader(part);
                    }
                }
               
            }
        }
       
        /// <summary>
        /// Hands one container box to the shared GASystem instance and sets IsExtracting only after
        /// ExtractArchive returns.
        /// </summary>
        private static void SetupExtractor(XO_ContainerBox bbox)
        {
            _SetupExtractor( bbox);
            IsExtracting = true;
        }
        private static void _SetupExtractor(XO_ContainerBox bBox)
        {
            GASystem.Instance.ExtractArchive(bBox);
        }

        /// <summary>
        /// Reports the extracted file count and byte total to tracking; it is called once the last
        /// box finishes.
        /// </summary>
        internal static void ExtractionStopped()
        {
            if (StateService.TrackingEnabled)
            {
                TrackingService.ExtractStop(AFilesExtracted, AExtractedSize, true);
            }
        }

        internal static void DownloadStopped()
        {
            if (StateService.TrackingEnabled)
            {
                TrackingService.DownloadStop();
            }
        }

        private static int numFiles = 0;
        private static int numBoxes = 0;
        /// <summary>
        /// Runs once per finished box. When the count reaches the number of boxes, extraction is
        /// reported as stopped and the window is told.
        /// </summary>
        private static void Gas_OnExtractedComplete()
        {
            numBoxes++;
            
            if (numBoxes == ResourceService.ClientContainerBoxes.Count)
            {
                ExtractionStopped();
                IsExtracting = false;
                StateService.MainWindow.OnExtractComplete();
            }
        }

        /// <summary>
        /// Adds one file and its size to the running totals, then sends the window the file name
        /// with the new percent of AllFilesTogether.
        /// </summary>
        private static void Gas_OnFileExtracted(string file, int filesize)
        {
            AFilesExtracted++;
            AExtractedSize += filesize;
            AExtractPercent = UtilService.CalculatePercent(AFilesExtracted, AllFilesTogether);
            StateService.MainWindow.OnFileExtracted(file, AExtractPercent);
            if (StateService.TrackingEnabled)
            {
                TrackingService.ExtractProgress(AFilesExtracted, filesize);
            }
        }
        
        /// <summary>
        /// File names of finished parts. The list also serves as the lock object for the queue and
        /// the completion counters.
        /// </summary>
        private static List<string> Completed = new List<string>();
        #region Download Functions
        private static void SetupDownloader(XO_ContainerPart part)
        {
            // Each part's download runs on a new thread of its own, stored on the part so Pause
            // and Downloader_OnComplete can end it.
            part.DownloadThread = new Thread(() => _SetupDownloader(part));
            part.DownloadThread.Start();
        }

        private static void _SetupDownloader(XO_ContainerPart part)
        {
            // A fresh ResumableDownloader is built each time, including when Resume restarts a
            // part. The three handlers are attached before Download starts, so no event is missed.
            part.Downloader = new ResumableDownloader(part);
            part.Downloader.OnProgress += Downloader_OnProgress;
            part.Downloader.OnComplete += Downloader_OnComplete;
            part.Downloader.OnError += Downloader_OnError;
            part.Downloader.Download();
        }

        private static void Downloader_OnError(string Error, bool Fatal, Exception error, XO_ContainerPart part)
        {
            if (StateService.TrackingEnabled)
            {
                TrackingService.DownloadError(error, part);
            }
            StateService.MainWindow.OnDownloadError(Error, Fatal);
        }

        private static void Downloader_OnComplete(XO_ContainerPart Part)
        {
            // Completion is keyed by file name, so a second report for the same part, such as
            // after a resume, is ignored. Two parts sharing a file name would count as one.
            // Parts finish on their own threads, so the bookkeeping and the queue are locked.
            lock (Completed)
            {
                if (Completed.Contains(Part.Filename)) return;
                Completed.Add(Part.Filename);
                CompletedParts++;
                IsDownloading = CompletedParts < ResourceService.ClientContainerParts.Count;
                if (CurrentDownloadThreads != -1)
                    CurrentDownloadThreads--;
                if (CompletedParts == ResourceService.ClientContainerParts.Count)
                {
                    StateService.MainWindow.OnAllDownloadsComplete();
                    long cSize = 0; 
                    // Extraction starts from the install folder, using the prefix of whichever
                    // part finished last. cSize stays 0, so tracking is given a zero size at the
                    // start.
                    DotNetZip_UnzipDirectory dnzipDir = new DotNetZip_UnzipDirectory(StateService.LocalInstallPath + @"\", Part.Prefix);
                    numFiles = dnzipDir.GetFilesNumInClient();
                    AllFilesTogether = numFiles;
                    StateService.MainWindow.OnFileExtractStart(numFiles);
                    if (StateService.TrackingEnabled)
                    {
                        TrackingService.ExtractStart(numFiles, cSize);
                    }
                    dnzipDir.OnFileExtracted += Gas_OnFileExtracted;
                    dnzipDir.OnExtractedComplete += Gas_OnExtractedComplete;
                    dnzipDir.StartDecompression();
                }
                else if (CurrentDownloadThreads != -1)
                {
                    // Parts found finished in Start's first pass leave the queue to Start.
                    NextDownloadThread();
                }
            }
            // Ends the part's worker thread and clears the reference. An exception from Abort, or
            // from a part that never had a thread, is swallowed.
            try
            {
                Part.DownloadThread.Abort();
                Part.DownloadThread = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Must be called with Completed locked. It takes the front of the queue, counts one more
        /// worker and starts it; an empty queue leaves the counter unchanged.
        /// </summary>
        private static void NextDownloadThread()
        {
            if (ToDownloadContainerParts.Count > 0)
            {
                XO_ContainerPart part;
                CurrentDownloadThreads++;
                part = ToDownloadContainerParts[0];
                ToDownloadContainerParts.Remove(part);
                SetupDownloader(part);

               
            }
        }

        private static void Downloader_OnProgress(XO_ContainerPart Part, long Downloaded, int Percent, TimeSpan Timespan, double Speed)
        {
            // Downloaded is the amount since the last report, because it is added to the running
            // totals. Interlocked keeps the sums exact when several workers report at once.
            Interlocked.Add(ref StateService.DownloadedBytes, Downloaded);
            Interlocked.Add(ref StateService.RemainingBytesToDownload, -Downloaded);
            Interlocked.Add(ref ActualNeededBytes, -Downloaded);
            Interlocked.Add(ref ActualDownloadedBytes, Downloaded);
            ElapsedTime = DateTime.Now - DownloadStarted;
            // Remaining time is the bytes still needed divided by the average rate in this
            // session. For example, 300 MB left at 2 MB/s gives 150 s. Every report carries at
            // least one byte, so the rate is never zero.
            EstimatedTime = TimeSpan.FromSeconds(ActualNeededBytes / (ActualDownloadedBytes / ElapsedTime.TotalSeconds));
            int TotalPercent = UtilService.CalculatePercent(StateService.DownloadedBytes, StateService.TotalBytesNeedToDownload);

            // Speed counts only bytes fetched in this session, in MB/s. For example, 104,857,600
            // bytes beyond what was on disk after 50 s gives 2.
            DownloadSpeed = (StateService.DownloadedBytes - StateService.AlreadyDownloadedBytes) / ElapsedTime.TotalSeconds / 1024 / 1024;

            StateService.MainWindow.OnDownloadProgress(TotalPercent, EstimatedTime, DownloadSpeed);
            if (StateService.TrackingEnabled)
            {
                TrackingService.DownloadProgress(TotalPercent, DownloadSpeed);
            }
        }
        #endregion
        #region Pause/Resume

        /// <summary>
        /// Pauses each downloader and ends its thread, ignoring exceptions from Abort. Parts that
        /// never started have no downloader or thread and are passed over.
        /// </summary>
        internal static void Pause()
        {
            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts)
            {
                part.Downloader?.Pause();
                try { part.DownloadThread?.Abort(); }
                catch { }
            }
        }


        internal static void Resume()
        {
            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts)
            {
                // Each part that was started and is not finished continues on a worker thread
                // of its own, as in SetupDownloader.
                if (part.Downloader != null && !Completed.Contains(part.Filename))
                    SetupDownloader(part);
            }
        }
        #endregion

        /// <summary>
        /// Resets three totals, then for each part not yet extracted asks the server for its size
        /// and reads the local file size. For example, 100 MB remote with 40 MB on disk adds 100 to
        /// TotalBytesNeedToDownload and, with getlocal, 40 to DownloadedBytes and
        /// AlreadyDownloadedBytes. AlreadyDownloadedBytes is not reset here, so it adds up over
        /// calls. The HEAD requests run one by one on the calling thread.
        /// </summary>
        public static void CollectContentLengths(bool getlocal = true)
        {
            StateService.TotalRemoteContainerLength = 0;
            StateService.TotalBytesNeedToDownload = 0;
            StateService.DownloadedBytes = 0;
            foreach (XO_ContainerPart part in ResourceService.ClientContainerParts)
            {
                if (!part.AlreadyExtracted)
                {
                    // LocalPath puts the file directly in the install folder, without the nPath
                    // folder that Start's existence check uses.
                    part.LocalPath = StateService.LocalInstallPath + "\\" + part.Filename;
                    part.RemoteContentLength = GetRemoteContentLength(part);
                    StateService.TotalRemoteContainerLength += part.RemoteContentLength;

                    if (StateService.LocalInstallPath != null)
                    {
                        part.LocalContentLength = UtilService.GetLocalContentLength(part.LocalPath);
                        StateService.TotalBytesNeedToDownload += part.RemoteContentLength;
                        if (getlocal)
                        {
                            StateService.DownloadedBytes += part.LocalContentLength;
                            StateService.AlreadyDownloadedBytes += part.LocalContentLength;
                        }
                    }
                }
            }
        }

        internal static long GetRemoteContentLength(XO_ContainerPart part)
        {
            int done = 0, tries = 10;
            while (done < tries)
            {
                try
                {
                    // Each try is a HEAD request with no proxy and a 10-second timeout. A success
                    // returns ContentLength, which is -1 when the server sends no length.
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(part.RemotePath);
                    req.Method = "HEAD";
                    req.Proxy = null;
                    req.Timeout = 10000;
                    using (WebResponse resp = req.GetResponse())
                    {
                        return resp.ContentLength;
                    }
                }
                catch (Exception e)
                {
                    TrackingService.Exception(e, "cdnConnectFail", "medium", part.RemotePath);
                    // The last failed try is reported a second time, as critical.
                    if (done == (tries - 1))
                    {
                        TrackingService.Exception(e, "cdnConnectCompleteFail", "critical", part.RemotePath);
                    }
                }
                done++;
            }
            // After ten failures the window shows an error and the part counts as 0 bytes.
            ShowError();
            return 0;
        }
    }
}
