/*
 * Reports downloader events to a configured tracking endpoint. Each event method builds a
 * TrackingCall named after the event and adds its own values, in most cases also the account IDs
 * from StateService. It then hands the call to Send, which starts an asynchronous WebClient
 * request and returns without waiting. Progress events are thinned so that each milestone is
 * reported once, and ExtractStop reports only once. The outcome of a request reaches only the
 * debug output, and nothing is retried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivoTra.Classes;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using BrivoTra.Classes.XMLObjects;
using System.Management;

namespace BrivoTra.Services
{
    public static partial class TrackingService
    {
        /// <summary>
        /// Milestone values that may be reported. A value must be added here, by an earlier or the
        /// current call, before it can be sent.
        /// </summary>
        private static List<Int32> DownloadPercentFinished = new List<Int32>();
        private static List<Int32> InstallPercentFinished = new List<Int32>();

        /// <summary>
        /// Set after the first ExtractStop report. Nothing in this class clears it, so later
        /// ExtractStop calls send nothing.
        /// </summary>
        private static Boolean ExtractStopped = false;
        /// <summary>
        /// This is a single flag, not a count. Every Send sets it and any completion clears it, so
        /// with several requests in flight it can read false while others are still pending.
        /// </summary>
        public static Boolean isSending = false;
        /// <summary>
        /// Records the percents, and below the file counts, already reported, so the same value is
        /// never sent twice.
        /// </summary>
        private static List<int> tmp = new List<int>();
        private static List<int> tmp2 = new List<int>();

        internal static void DownloadProgress(Int32 percent, Double dlspeed)
        {
            {

                // Registers the next milestone before testing the current percent. Suppose
                // GetNextDownloadProgress(3) returns 10. At 3, the list gets 10 and nothing is
                // sent. A later call at 10 finds 10 listed but not in tmp, so it records 10 and
                // sends. A second call at 10 is skipped.
                Int32 nextpercent = UtilService.GetNextDownloadProgress(percent);

                if (!DownloadPercentFinished.Contains(nextpercent))
                    DownloadPercentFinished.Add(nextpercent);

                if (DownloadPercentFinished.Contains(percent) && !tmp.Contains(percent))
                {
                    tmp.Add(percent);

                    {
                        DownloadPercentFinished.Add(percent);

                        var call = TrackingCall.Create("DownloadProgress");
                        call.AddCustomValue("dpercent", percent);
						call.AddCustomValue("dspeed", dlspeed);
                        call.AddCustomValue("accid", (Double)StateService.AccountId);
                        call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
                        TrackingService.Send(call);

                    }
                }
            }
        }

        internal static void ExtractProgress(Int32 filecount, Int32 filesize)
        {
            {

                // Uses the same milestone scheme as DownloadProgress, keyed by file count instead
                // of percent, with tmp2 as the record of values already sent.
                Int32 nextpercent = UtilService.GetNextInstallProgress(filecount);

                if (!InstallPercentFinished.Contains(nextpercent))
                    InstallPercentFinished.Add(nextpercent);

                if (InstallPercentFinished.Contains(filecount) && !tmp2.Contains(filecount))
                {
                    tmp2.Add(filecount);
                    {
                        InstallPercentFinished.Add(filecount);

                        var call = TrackingCall.Create("ExtractProgress");
                        call.AddCustomValue("fcdone", filecount);
                        call.AddCustomValue("fsdone", filesize);
                        call.AddCustomValue("accid", (Double)StateService.AccountId);
                        call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
                        TrackingService.Send(call);

                    }
                }
            }
        }

        internal static void SessionStart()
        {
            var call = TrackingCall.Create("SessionStart");
            // Only the whole-hour part of the UTC offset is sent; for example, UTC+05:30 gives 5
            // and UTC-03:30 gives -3.
            call.AddCustomValue("tzone", TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours.ToString());
            call.AddCustomValue("locale", UtilService.GetCountryCode());
            // OS Version Info
            var arr = UtilService.GetOSVersions();
            // GetOSVersions must return at least four entries, read in order as the os, ver, bit
            // and osfull values.
            call.AddCustomValue("os", arr[0]);
            call.AddCustomValue("ver", arr[1]);
            call.AddCustomValue("bit", arr[2]);
            call.AddCustomValue("osfull", arr[3]);
            call.AddCustomValue("hwgpu", UtilService.GetGPU());
            call.AddCustomValue("hwcpu", UtilService.GetCPU());
            call.AddCustomValue("hwram", UtilService.GetRAM());
            call.AddCustomValue("hwuuid", UtilService.GetUUID());
            call.AddCustomValue("fromresume", StateService.CanResume);
            call.AddCustomValue("dnodeip", StateService.CDNNodeIP);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);

            foreach (var cv in StateService.TrackingCustomValues)
            {
                call.AddCustomValue(cv.Key, cv.Value);
            }

            TrackingService.Send(call);
        }

        internal static void SessionEnd()
        {
            var call = TrackingCall.Create("SessionClose");
            call.AddCustomValue("iscomplete", StateService.Finished);
            call.AddCustomValue("accid", (Double) StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void DownloadStart()
        {

            var call = TrackingCall.Create("DownloadStart");
            // The install path is URL-encoded here, before it is added to the call.
            call.AddCustomValue("ipath", HttpUtility.UrlEncode(StateService.LocalInstallPath));
            // Byte totals are sent as strings, while ExtractStart sends sizes as Double.
            call.AddCustomValue("dstotal", StateService.TotalBytesNeedToDownload.ToString());
            call.AddCustomValue("dsdone", StateService.DownloadedBytes.ToString());
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void DownloadStop()
        {
            // Sends only the event name, without account IDs.
            TrackingService.Send(TrackingCall.Create("DownloadStop"));
        }

        internal static void ExtractStart(Int32 files, Int64 size)
        {
            var call = TrackingCall.Create("ExtractStart");
            call.AddCustomValue("fctotal", files);
            call.AddCustomValue("fcdone", 0);
            call.AddCustomValue("fstotal", (Double)size); //size is long aka Int64, Double has enough precision to hold 53bit integers
            call.AddCustomValue("fsdone", 0);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void ExtractError(Exception e, String partname, String name)
        {
            var call = TrackingCall.Create("ExtractError");
            call.AddCustomValue("pname", partname);
            call.AddCustomValue("fname", name);
            // The exception's HRESULT is sent as its error code.
            call.AddCustomValue("errorcode", Marshal.GetHRForException(e));
            call.AddCustomValue("errormsg", e.Message);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void ExtractStop(Int32 files, Int64 size, Boolean complete)
        {
            // Ensures the end of extraction is reported no more than once.
            if (!ExtractStopped)
            {
                var call = TrackingCall.Create("ExtractStop");
                call.AddCustomValue("fcdone", files);
                call.AddCustomValue("fsdone", (Double)size); //size is long aka Int64, Double has enough precision to hold 53bit integers
                call.AddCustomValue("iscomplete", complete);
                call.AddCustomValue("accid", (Double)StateService.AccountId);
                call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
                TrackingService.Send(call);
                ExtractStopped = true;
            }
        }

        internal static void PrereqRunStart(String file)
        {
            var call = TrackingCall.Create("PrereqRunStart");
            call.AddCustomValue("ename", file);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void PrereqRunEnd(String file, Int32 exitcode)
        {
            var call = TrackingCall.Create("PrereqRunEnd");
            call.AddCustomValue("ename", file);
            call.AddCustomValue("exitcode", exitcode);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void MenuClicked(String text, String url)
        {
            var call = TrackingCall.Create("MenuClicked");
            call.AddCustomValue("lname", text);
            call.AddCustomValue("lurl", url);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void SliderClick(String text, String image, String url)
        {
            var call = TrackingCall.Create("SliderClick");
            call.AddCustomValue("sname", text);
            call.AddCustomValue("surl", url);
            call.AddCustomValue("simage", image);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            TrackingService.Send(call);
        }

        internal static void Exception(Exception ex, String sErrType = "", String sErrLevel = "", String sMoreInfo = "")
        {
            // This is the only event method that returns early when tracking is disabled.
            if (!StateService.TrackingEnabled)
            {
                return;
            }
            string ErrorMessage = ex.Message;
            string StackTrace = ex.StackTrace;
            // The line number comes from the first stack frame, with file information requested.
            // Without debugging symbols, GetFileLineNumber returns 0.
            System.Diagnostics.StackTrace modifyline = new System.Diagnostics.StackTrace(ex, true);
            System.Diagnostics.StackFrame frame = modifyline.GetFrame(0);
            Int32 line = frame.GetFileLineNumber();

            var call = TrackingCall.Create("DownloaderExecutableException");
            
            call.AddCustomValue("type", sErrType);
            call.AddCustomValue("level", sErrLevel);
            call.AddCustomValue("exception", ErrorMessage);
            call.AddCustomValue("stacktrace", StackTrace);
            call.AddCustomValue("line", line);
            call.AddCustomValue("accid", (Double)StateService.AccountId);
            call.AddCustomValue("gameaccid", (Double)StateService.GameAccountId);
            call.AddCustomValue("more", sMoreInfo);
            TrackingService.Send(call);
        }

        private static void Send(TrackingCall call)
        {
			TrackingService.isSending = true;
			WebClient wc = new WebClient();
			// GET puts the encoded call after a question mark in the URL. Otherwise the same
			// string is posted as a form body.
			if (StateService.TrackingHTTPMethod == TrackingHTTPMethod.GET) {
				// The handler captures the call. The request runs in the background, so Send
				// returns at once.
				wc.DownloadStringCompleted += (object o, DownloadStringCompletedEventArgs e) => SendComplete(e, call);
				wc.DownloadStringAsync(new Uri(StateService.TrackingURL + "?" + call.GetQuerystring()));
			} else {
				wc.UploadStringCompleted += (object o, UploadStringCompletedEventArgs e) => SendComplete(e, call);
				wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				wc.UploadStringAsync(new Uri(StateService.TrackingURL), call.GetQuerystring());
			}
        }

        private static void SendComplete(DownloadStringCompletedEventArgs e, TrackingCall call)
        {
            // Clears the shared flag and writes the outcome to debug output only; the response
            // body is not read.
            TrackingService.isSending = false;
            if (e.Error == null)
                Debug.WriteLine("No Error Detected");
            else
                Debug.WriteLine("Error occured: " + e.Error.Message);
        }

        private static void SendComplete(UploadStringCompletedEventArgs e, TrackingCall call)
        {
            // Handles the POST path in the same way as the GET handler above.
            TrackingService.isSending = false;
            if (e.Error == null)
                Debug.WriteLine("No Error Detected");
            else
                Debug.WriteLine("Error occured: " + e.Error.Message);
        }
    }
}
