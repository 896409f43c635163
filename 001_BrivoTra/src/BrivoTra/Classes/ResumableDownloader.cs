/*
 * Downloads one container part over HTTP to its local path and resumes from the bytes already on
 * disk. Download runs a blocking loop on the caller's thread. The loop waits for the remote
 * length, ends at once if the local length already matches it, and discards a local file that is
 * longer. Otherwise it requests a range starting at the local length and appends each buffer it
 * reads. The part's LocalContentLength is the shared state that lets each retry, or a later
 * Download call after Pause, continue where writing stopped.
 */
using BrivoTra.Classes.XMLObjects;
using BrivoTra.Services;
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace BrivoTra.Classes
{
    public class ResumableDownloader
    {
        public event DownloadProgress OnProgress;

        public delegate void DownloadProgress(XO_ContainerPart Part, long BytesDownloaded, int Percent, TimeSpan Timespan, double Speed);

        public event DownloadComplete OnComplete;

        public delegate void DownloadComplete(XO_ContainerPart Part);

        public event DownloadError OnError;

        public delegate void DownloadError(string Error, bool Fatal, Exception e, XO_ContainerPart part);


        /// <summary>
        /// Reused for every read; each Read fills at most these 1,024,000 bytes.
        /// </summary>
        private byte[] _Buffer = new byte[1024000];

        /// <summary>
        /// Set by Download and cleared by Pause. It is checked at the outer loop and before each
        /// read, and it also suppresses completion and non-fatal error events once paused.
        /// </summary>
        private bool Active;

        private XO_ContainerPart ContainerPart;
        /// <summary>
        /// Becomes true once a remote length is known, so later failures are retried instead of
        /// ending the download as fatal.
        /// </summary>
        private bool FirstConnected = false;
        /// <summary>
        /// Cleared only on a finished download or a fatal error, either of which ends the outer
        /// loop.
        /// </summary>
        private bool Unfinished = true;

        public ResumableDownloader(XO_ContainerPart part)
        {
            ContainerPart = part;
        }

        public void Download()
        {
            Active = true;
            _Start();
        }

        private void _Start()
        {
            while (Unfinished && Active)
            {
                FileStream WritingStream = null;
                HttpWebResponse WebResponse = null;

                try
                {
                    // Polls every five seconds, sleeping before the first query too, until the
                    // service returns a nonzero length.
                    while (ContainerPart.RemoteContentLength == 0) // No File length
                    {
                        Thread.Sleep(5000);
                        ContainerPart.RemoteContentLength = DownloadService.GetRemoteContentLength(ContainerPart);
                    }

                    FirstConnected = true; // Connected succesfully

                    // Equal lengths need no request, and the return ends the loop.
                    if (ContainerPart.LocalContentLength == ContainerPart.RemoteContentLength) // File is downloaded
                    {
                        _Complete();
                        return;
                    }

                        // A local file longer than the remote one cannot be resumed, so it is
                        // deleted and the download starts again from zero.
                        if (ContainerPart.LocalContentLength > ContainerPart.RemoteContentLength) // Failed file with all data downloaded
                        {
                            File.Delete(ContainerPart.LocalPath);
                            ContainerPart.LocalContentLength = 0;
                            Thread.Sleep(10);
                        }

                        // Append mode writes after the existing bytes, which matches the range
                        // start requested below.
                        WritingStream = new FileStream(ContainerPart.LocalPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        var RequestStream = (HttpWebRequest)HttpWebRequest.Create(ContainerPart.RemotePath);

                        RequestStream.Proxy = null;

                        // For example, with 4000 of 10000 bytes on disk this asks for bytes 4000
                        // onward, and the response carries the remaining 6000.
                        RequestStream.AddRange(ContainerPart.LocalContentLength); // Add range resume 

                        // A response or read that takes longer than ten seconds throws, and the
                        // catch then reconnects.
                        RequestStream.Timeout = 10000;
                        RequestStream.ReadWriteTimeout = 10000;

                        WebResponse = RequestStream.GetResponse() as HttpWebResponse;
                        // A server that ignores the range sends the whole file, which replaces the
                        // partial one instead of being appended to it.
                        if (WebResponse.StatusCode != HttpStatusCode.PartialContent)
                        {
                            WritingStream.Close();
                            WritingStream = new FileStream(ContainerPart.LocalPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                            ContainerPart.LocalContentLength = 0;
                        }
                        Stream WriteStream = WebResponse.GetResponseStream();
                        var MaxBytes = WebResponse.ContentLength;
                        int BytesRead = 0;

                        var StartTime = DateTime.Now;
                        TimeSpan TimeRun, Remaining;
                        double BytesPerSecond = 0;

                        int BytesSecond = 0;
                        // The response length is the bytes still to come, so this counts down to
                        // zero as reads arrive.
                        long TotalBytesLeft = MaxBytes;

                        // Stops on the part's sizes; a stream that ends before them throws, so
                        // the download restarts from the appended length.
                        while (ContainerPart.LocalContentLength < ContainerPart.RemoteContentLength)
                        {
                            if (!Active) break;

                            BytesRead = WriteStream.Read(_Buffer, 0, _Buffer.Length);

                            if (BytesRead > 0)
                            {
                                WritingStream.Write(_Buffer, 0, BytesRead);
                                // Flushing each buffer keeps the file size in step with
                                // LocalContentLength, so a retry resumes at the right offset.
                                WritingStream.Flush();

                                ContainerPart.LocalContentLength += BytesRead;

                                BytesSecond += BytesRead;
                                TotalBytesLeft -= BytesRead;

                                TimeRun = DateTime.Now - StartTime;
                                // For example, 2,000,000 bytes in 4 seconds is 500,000 bytes per
                                // second, so 6,000,000 bytes left gives 12 seconds. The speed
                                // below is then about 0.48 MB per second.
                                Remaining = TimeSpan.FromSeconds(TotalBytesLeft / (BytesSecond / TimeRun.TotalSeconds));
                                BytesPerSecond = ((BytesSecond / TimeRun.TotalSeconds) / 1024f / 1024f);

                                // The second argument is this read's byte count, not the running
                                // total.
                                OnProgress?.Invoke(ContainerPart, BytesRead, UtilService.CalculatePercent(ContainerPart.LocalContentLength, ContainerPart.RemoteContentLength), Remaining, BytesPerSecond);

                            }
                            else throw new EndOfStreamException();

                        }

                        WebResponse.Close();
                        WritingStream.Flush();
                        WritingStream.Close();

                        // After a pause the lengths differ and Unfinished stays true, but the
                        // cleared Active flag still ends the loop.
                        if (ContainerPart.LocalContentLength == ContainerPart.RemoteContentLength)
                        {
                            if (Active)
                            {
                                _Complete();
                            }
                            Unfinished = false;
                        }

                }
                catch (Exception e)
                {
                    try
                    {
                        WebResponse?.Close();
                        WritingStream?.Flush();
                        WritingStream?.Close();
                    }
                    catch
                    {
                        // wont be used error handling
                    }
                    // Reports the error as not fatal, unless a pause caused it, then reconnects;
                    // the window's handler waits before it returns.
                    if (FirstConnected)
                    {
                        if (Active) OnError?.Invoke(ResourceService.GetString("FailedToConnect"), false, e, ContainerPart);
                        continue; // Lets restart download
                    }
                    else
                    {
                        // Failing before the remote length was ever obtained ends the download
                        // with no retry.
                        Unfinished = false;
                        OnError?.Invoke(ResourceService.GetString("FailedToConnect"), true, e, ContainerPart);
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect at the next check, so a read already in progress finishes first.
        /// </summary>
        public void Pause()
        {
            Active = false;
        }

        private void _Complete()
        {
            OnComplete?.Invoke(ContainerPart);
        }
    }
}
