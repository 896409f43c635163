/*
 * Reports a failed container-part download as a DownloadError tracking call that carries the
 * part's URL-encoded address, an error code, the HTTP status where there is one, and the
 * exception's message.
 */
using System;
using System.Net;
using System.Web;
using BrivoTra.Classes;
using BrivoTra.Classes.XMLObjects;

namespace BrivoTra.Services
{
    /// <summary>
    /// Tracking events that name the downloader's own container parts.
    /// </summary>
    public static partial class TrackingService
    {
        internal static void DownloadError(Exception error, XO_ContainerPart part)
        {
            var call = TrackingCall.Create("DownloadError");
            call.AddCustomValue("uri", HttpUtility.UrlEncode(part.RemotePath));
            // Only a WebException carries a status and possibly a response, so any other exception
            // sends 0 for both codes. When the response is not an HttpWebResponse, httpcode is
            // passed as null.
            var we = error as WebException;
            if (we != null)
            {
                call.AddCustomValue("errorcode", we.Status.GetHashCode());
                call.AddCustomValue("httpcode", (we.Response as HttpWebResponse)?.StatusCode.ToString());
            }
            else
            {
                call.AddCustomValue("errorcode", 0);
                call.AddCustomValue("httpcode", 0);
            }
            call.AddCustomValue("errormsg", error.Message);
            TrackingService.Send(call);
        }
    }
}
