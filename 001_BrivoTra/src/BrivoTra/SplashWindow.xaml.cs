/*
 * Shows a splash window while a worker thread fetches and parses the game's XML configuration,
 * then hands control to the main window. On load, the main window is built on the UI thread and
 * Load starts on a new thread. Load marks resume state, gets the XML from a local override file or
 * over HTTP with retries, and feeds it to XMLService and ResourceService. It then posts the main
 * window's Init and Show back to the dispatcher. Any failure logs, shows a message box and ends
 * the process.
 */
using BrivoTra.Services;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace BrivoTra
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SpashWindow : Window
    {
        public SpashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created here on the UI thread, since WPF windows belong to the thread that creates
            // them; Load only touches it through the dispatcher.
            StateService.MainWindow = new MainWindow();
            new Thread(() => Load()).Start();
        }

        /// <summary>
        /// Runs on the worker thread: the message box blocks until dismissed, then the error is
        /// logged and the process exits with code 0.
        /// </summary>
        private void ShowError()
        {
            System.Windows.MessageBox.Show("Error while reading xml file. Try updating your downloader!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Tracking.writeErrorLog(ResourceService.GetXMLLoadError());
            Dispatcher.BeginInvoke(new MethodInvoker(() =>
                System.Windows.Application.Current.Shutdown()));
            Environment.Exit(0);
        }

        private void Load()
        {
            if (UtilService.IsResume())
            {
                StateService.CanResume = true;
            }

            try
            {
                // XMLURL is a format string whose placeholder is filled with the game key; a false
                // result from XMLService.Init is treated like an exception.
                var xmlResult = XMLService.Init(_GetXMLData(String.Format(StateService.XMLURL, StateService.GameKey)));
                if (!xmlResult)
                {
                    ShowError();
                    return;
                }

                ResourceService.Init();
            }
            catch (Exception e)
            {
                Tracking.writeErrorLog(e.Message);
                Tracking.writeErrorLog(e.Source);
                Tracking.writeErrorLog(e.StackTrace);
                ShowError();
                return;
            }
            // BeginInvoke does not wait, so the session-start tracking below can run before the
            // main window is shown.
            Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                StateService.MainWindow.Init();
                Thread.Sleep(100);
                this.Hide();
                StateService.MainWindow.Show();
            }));

            if (StateService.TrackingEnabled)
            {
                TrackingService.SessionStart();
            }
        }

        private string _GetXMLData(string url)
        {
            // A URL naming the override file is first read as a local path; if that read throws,
            // the same string is tried over HTTP.
            if (url.Contains("XMLOverride.xml"))
            {
                try
                {
                    return File.ReadAllText(url);
                }
                catch (Exception)
                {
                }
            }

            string res = null;
            var httpStatus = 0;
            HttpWebResponse resp = null;
            var retryMaxTimes = 10;
            var i = 0;

            // Up to 10 attempts, each with a 10-second timeout and no proxy; a 200 response
            // returns at once.
            while (i < retryMaxTimes)
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Proxy = null;
                request.Timeout = 10 * 1000;

                try
                {
                    //get downloader cdn node
                    if (string.IsNullOrEmpty(StateService.CDNNodeIP))
                    {
                        var point = request.ServicePoint;
                        // Registered only while no CDN IP is known: when the connection binds it
                        // records the server's address, and returning null lets the system pick
                        // the local endpoint.
                        point.BindIPEndPointDelegate += (servicePoint, remoteEndPoint, retryCount) =>
                        {
                            StateService.CDNNodeIP = remoteEndPoint.Address.ToString();
                            return null;
                        };
                    }

                    resp = (HttpWebResponse)request.GetResponse();
                    using (var streamReader = new StreamReader(resp.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")))
                    {
                        res = streamReader.ReadToEnd();
                    }

                    httpStatus = (int)resp.StatusCode;
                    if (httpStatus == (int)HttpStatusCode.OK)
                    {
                        return res;
                    }
                }
                catch (WebException webExcp)
                {
                    // A protocol error means the server answered with an error status, so its code
                    // is kept and the response closed.
                    if (webExcp.Status == WebExceptionStatus.ProtocolError)
                    {
                        httpStatus = (int)((HttpWebResponse)webExcp.Response).StatusCode;
                        webExcp.Response.Close();
                    }
                    TrackingService.Exception(webExcp, "cdnConnectFail", "medium", url);
                    if (i == retryMaxTimes - 1)
                    {
                        TrackingService.Exception(webExcp, "cdnConnectCompleteFail", "critical", url);
                    }
                }
                i++;
            }
            if (resp != null)
                resp.Close();

            // Returns null if no attempt read a body; otherwise the last body read, even when its
            // status was not 200.
            return res;
        }

        /// <summary>
        /// Encodes to UTF-8 bytes, converts them to code page 1252 and decodes, so characters
        /// outside Windows-1252 are changed by that encoding's fallback.
        /// </summary>
        public string ConvertUTF8ToWin1252(string source)
        {
            Encoding utf8 = new System.Text.UTF8Encoding();
            Encoding win1252 = System.Text.Encoding.GetEncoding(1252);

            byte[] utf8Bytes = utf8.GetBytes(source);
            byte[] win1252Bytes = Encoding.Convert(utf8, win1252, utf8Bytes);
            return win1252.GetString(win1252Bytes);
        }
    }
}
