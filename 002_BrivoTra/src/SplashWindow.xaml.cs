/*
 * Loads the game's XML configuration behind a splash screen and then opens the real window.
 * Window_Loaded builds MainWindow on the UI thread and starts a worker thread for Load. Load
 * fetches the XML, initialises XMLService and ResourceService, and posts back through the
 * Dispatcher to hide the splash and show either MainWindow or a new UninstallWindow. _GetXMLData
 * reads a local override file or downloads over HTTP, recording the server address in
 * StateService.CDNNodeIP. A load failure ends in ShowError, which reports and exits the process.
 */
using BrivoTra.Services;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BrivoTra
{
    /// <summary>
    /// Interaktionslogik für SplashWindow.xaml
    /// </summary>
    public partial class SpashWindow : Window
    {
        public SpashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Created here because WPF windows must be built on the UI thread; Load later only
            // calls Init on it through the Dispatcher.
            StateService.MainWindow = new MainWindow();
            (new Thread(() => Load())).Start();
        }

        /// <summary>
        /// Called from the worker thread, so the message box blocks that thread until dismissed;
        /// Environment.Exit then ends the process.
        /// </summary>
        private void ShowError()
        {
            System.Windows.MessageBox.Show("Error while reading xml file. Please send the Action.log to talmenia or try updating your downloader!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            Tracking.writeErrorLog(ResourceService.GetXMLLoadError());

            this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                System.Windows.Application.Current.Shutdown();
            }));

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
                bool success = XMLService.Init(_GetXMLData(string.Format(StateService.XMLURL, StateService.GameKey)));
                if (!success)
                {
                    ShowError();
                    return;
                }
                ResourceService.Init();
            }
            catch (Exception ex)
            {
                Tracking.writeErrorLog(ex.Message);
                Tracking.writeErrorLog(ex.Source);
                Tracking.writeErrorLog(ex.StackTrace);
                ShowError();
                return;
            }

            // Window work is posted to the UI thread because Load runs on the worker; the splash
            // is hidden rather than closed.
            this.Dispatcher.BeginInvoke(new MethodInvoker(() =>
            {
                StateService.MainWindow.Init();
                Thread.Sleep(100);
                this.Hide();

                if (!App.IsStartedAsUninstaller)
                {
                    StateService.MainWindow.Show();
                }
                else
                {
                    StateService.UninstallWindow = new UninstallWindow();
                    StateService.UninstallWindow.Show();
                }
            }));

            // Runs on the worker right after posting, so it does not wait for the windows to
            // appear.
            if (StateService.TrackingEnabled)
            {
                TrackingService.SessionStart();
            }
        }

        private string _GetXMLData(string url)
        {
            // If reading the override file fails, the same string falls through to the web request
            // below.
            if (url.Contains("XMLOverride.xml"))
            {
                try
                {
                    return File.ReadAllText(url);
                }
                catch (Exception) { }
            }

            string html = null;
            int status = 0;

            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                request.Method = "GET";
                request.Proxy = null;
                request.Timeout = 10000;

                if (string.IsNullOrEmpty(StateService.CDNNodeIP))
                {
                    // The address is recorded only when no node is known yet; returning null
                    // leaves the choice of local endpoint to the system.
                    request.ServicePoint.BindIPEndPointDelegate += delegate(ServicePoint servicePoint,
                            IPEndPoint remoteEndPoint, int retryCount)
                    {
                        StateService.CDNNodeIP = remoteEndPoint.Address.ToString();
                        return null;
                    };
                }

                response = (HttpWebResponse)request.GetResponse();

                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    html = reader.ReadToEnd();
                }
                status = (int)response.StatusCode;
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    status = (int)((HttpWebResponse)ex.Response).StatusCode;
                    ex.Response.Close();
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return html;
        }

        public string ConvertUTF8ToWin1252(string source)
        {
            Encoding utf8 = new UTF8Encoding();
            Encoding win1252 = Encoding.GetEncoding(1252);
            byte[] inputBytes = utf8.GetBytes(source);
            byte[] outputBytes = Encoding.Convert(utf8, win1252, inputBytes);
            return win1252.GetString(outputBytes);
        }
    }
}
