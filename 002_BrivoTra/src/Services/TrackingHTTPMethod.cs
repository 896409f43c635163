/*
 * Names the two HTTP methods, GET and POST, as values for choosing how a request is sent.
 */
using System.Windows;
using System.Web;
using BrivoTra;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Security.Cryptography;
using BrivoTra.Classes;

namespace BrivoTra.Services
{
    public enum TrackingHTTPMethod
    {
        GET, POST
    }

}
