/*
 * Reads a trailer at the end of the program's own executable file and splits it into session
 * values stored in StateService. It then allows one running instance through a named mutex: a
 * second launch brings the existing window forward and exits. The first instance also notes an
 * uninstall-prompt argument and an XMLOverride.xml file in the working directory. On exit or an
 * unhandled exception, a running download or extraction is reported stopped through
 * DownloadService.
 */
using BrivoTra.Services;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace BrivoTra
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held from startup until OnExit, where it is released only while still non-null.
        /// </summary>
        private Mutex _InstanceMutex = null;
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Set true when any startup argument equals "/uninstallprompt"; stays false otherwise.
        /// </summary>
        public static bool IsStartedAsUninstaller = false;
        /// <summary>
        /// Reads the last 150 bytes of the executable and decodes them as UTF-8; a file shorter
        /// than 150 bytes makes the Seek throw, which OnStartup reports as error 1.
        /// </summary>
        private String extractPayload()
        {
            using (var br = new BinaryReader(File.Open(UtilService.AssemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                const int PAYLOAD_LEN = 150;
                br.BaseStream.Seek(-PAYLOAD_LEN, SeekOrigin.End);
                byte[] b = br.ReadBytes(PAYLOAD_LEN);
                return Encoding.UTF8.GetString(b);
            }
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            String[] payload = new String[] {};

            try
            {
                // Keeps the text after the first "payload|" marker and splits it on '|', so a
                // trailer ending "payload|abc|K1|42|7" yields ["abc","K1","42","7"]. A trailer
                // without the marker has no element 1, and that exception lands in the catch
                // below.
                payload = extractPayload().Split(new String[] { "payload|" }, StringSplitOptions.None)[1].Split(new char[] { '|' });
            }
            catch (Exception)
            {
                MessageBox.Show(ResourceService.GetString("Error") + " 1. " + ResourceService.GetString("GeneralDownloadError"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Shutdown();
                Environment.Exit(0);
            }

            // The first two fields are required; fewer than two ends the process with error 2.
            if (payload.Length < 2)
            {
                MessageBox.Show(ResourceService.GetString("Error") + " 2. " + ResourceService.GetString("GeneralDownloadError"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                this.Shutdown();
                Environment.Exit(0);
            }

            StateService.RandDUID = payload[0];
            StateService.GameKey = payload[1];
            // The third and fourth fields, when present, are parsed as long account ids.
            if (payload.Length > 2)
            {
                StateService.AccountId = long.Parse(payload[2]);
            }
            if (payload.Length > 3)
            {
                StateService.GameAccountId = long.Parse(payload[3]);
            }
            // Registered only after the payload is read, so the failures above are reported by
            // their own message boxes instead.
            AppDomain.CurrentDomain.UnhandledException += Application_UnhandledException;

            bool aIsNewInstance = false;
            // Asks for initial ownership of the name "GDownloader"; aIsNewInstance comes back
            // false when another process already holds it.
            _InstanceMutex = new Mutex(true, @"GDownloader", out aIsNewInstance);
            if (!aIsNewInstance)
            {
                var aCurrentProcess = Process.GetCurrentProcess();
                // Every other process with the same name has its main window shown and then
                // brought to the foreground, with a 100 ms pause between the two calls.
                foreach (var aProcess in Process.GetProcessesByName(aCurrentProcess.ProcessName))
                {
                    if (aProcess.Id != aCurrentProcess.Id)
                    {
                        // SHOW PROGRAM
                        App.ShowWindow(aProcess.MainWindowHandle, 9);
                        Thread.Sleep(100);
                        App.SetForegroundWindow(aProcess.MainWindowHandle);
                    } 
                }
                // Cleared so that OnExit does not release a mutex this process never acquired.
                _InstanceMutex = null;
                Environment.Exit(0);
            }
            else
            {
                int i = 0;
                for(i = 0; i != e.Args.Length; i++)
                {
                    if(e.Args[i] == "/uninstallprompt")
                    {
                        IsStartedAsUninstaller = true;
                    }
                }
                // The relative path is checked against the current working directory, and that
                // directory's full path to the file replaces StateService.XMLURL.
                if (File.Exists("XMLOverride.xml"))
                {
                    Debug.WriteLine("# TAKE XMLOverride from: "+ System.IO.Directory.GetCurrentDirectory() + "\\XMLOverride.xml");
                    StateService.XMLURL = System.IO.Directory.GetCurrentDirectory() + "\\XMLOverride.xml";
                }
                // Only the first instance reaches the base startup.
                base.OnStartup(e);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if(_InstanceMutex != null)
            {
                this._InstanceMutex.ReleaseMutex();
            }
            // Each flag is checked on its own, so a download and an extraction that are both
            // running are both reported stopped.
            if(DownloadService.IsDownloading)
            {
                DownloadService.DownloadStopped();
            }
            if (DownloadService.IsExtracting)
            {
                DownloadService.ExtractionStopped();
            }
            base.OnExit(e);
        }


        private void Application_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (DownloadService.IsDownloading)
            {
                DownloadService.DownloadStopped();
            }
            if(DownloadService.IsExtracting)
            {
                DownloadService.ExtractionStopped();
            }

            // With a main window, the error is shown there; without one, a message box is shown
            // and the process ends.
            if(StateService.MainWindow != null)
            {
                StateService.MainWindow.OpenErrorPrompt(ResourceService.GetString("UnknownError"),true);
            }
            else
            {
                MessageBox.Show(ResourceService.GetString("UnknownError"));
                this.Shutdown();
                Environment.Exit(0);
            }
        }
    }
}
