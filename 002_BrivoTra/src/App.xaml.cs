/*
 * Prepares the uninstaller process before any window opens. OnStartup takes GameKey and RandDUID
 * from the command line, or else from an uninst.info file in the working directory, and exits with
 * a message when neither is available. A named mutex keeps a single instance: a second start
 * raises the other instance's window and quits, and the owning instance releases the mutex in
 * OnExit. Unhandled exceptions go to the main window's error prompt when StateService holds one,
 * and otherwise to a message box followed by exit.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace BrivoTra
{
    /// <summary>
    /// Interaktionslogik für "App.xaml"
    /// </summary>
    public partial class App : Application
    {
        private Mutex _InstanceMutex = null;
        [DllImportAttribute("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImportAttribute("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Reads the last 42 bytes of the file at UtilService.AssemblyPath as UTF-8 text; a file
        /// shorter than 42 bytes makes the seek throw an IOException.
        /// </summary>
        private string extractPayload()
        {
            using (BinaryReader reader = new BinaryReader(File.Open(Services.UtilService.AssemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                reader.BaseStream.Seek(-42, SeekOrigin.End);
                var buf = reader.ReadBytes(42);
                return Encoding.UTF8.GetString(buf);
            }
        }

        public static bool IsStartedAsUninstaller = false;
        protected override void OnStartup(StartupEventArgs e)
        {            
            // Each flag takes the next argument as its value; a flag given last is ignored.
            for (int i = 0; i != e.Args.Length; ++i)
            {
                if (e.Args[i] == "/gk" && i + 1 < e.Args.Length)
                {
                    Services.StateService.GameKey = e.Args[i + 1];
                }
                if (e.Args[i] == "/duid" && i + 1 < e.Args.Length)
                {
                    Services.StateService.RandDUID = e.Args[i + 1];
                }
            }

            // Runs when either value is still missing, and a well-formed file then replaces both.
            if (Services.StateService.GameKey == null || Services.StateService.RandDUID == null)
            {
                if (System.IO.File.Exists(System.IO.Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar+"uninst.info"))
                {
                    StreamReader uinfile = new StreamReader(System.IO.Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar + "uninst.info");
                    String uinfo = uinfile.ReadLine();
                    uinfile.Close();           
                    // The first line is split at a pipe into key and id, so "abc|42" gives GameKey
                    // "abc" and RandDUID "42"; any other number of parts changes nothing.
                    string[] uninfo = uinfo.Split('|');
                    if (uninfo.Length == 2)
                    {
                        Services.StateService.RandDUID = uninfo[1];
                        Services.StateService.GameKey = uninfo[0];
                    }
                }
                else
                {
                    string uninstallNoGamekeyMsg = Services.ResourceService.GetString("CallUninstallFromControl");
                    // A result equal to the key is treated as missing text and replaced by the
                    // English message.
                    if (uninstallNoGamekeyMsg.Equals("CallUninstallFromControl"))
                    {
                        uninstallNoGamekeyMsg = "Please call the uninstaller from system control panel.";
                    }
                    System.Windows.MessageBox.Show(uninstallNoGamekeyMsg);
                    this.Shutdown();
                    Environment.Exit(0);
                }
            }

            AppDomain.CurrentDomain.UnhandledException += Application_UnhandledException;

            bool alreadyRunning = false;
            // The out value is true when this call created, and so owns, the mutex; false means
            // another process already holds the name.
            _InstanceMutex = new Mutex(true, "GDownloaderUninstaller", out alreadyRunning);
            if (!alreadyRunning)
            {
                // try to bring a possible running instance to the front
                System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName);
                foreach (System.Diagnostics.Process process in processes)
                    if (process.Id != currentProcess.Id)
                    {
                        // Show command 9 restores the other instance's window, and 100 ms pass
                        // before that window is brought to the foreground.
                        ShowWindow(process.MainWindowHandle, 9);
                        Thread.Sleep(100);
                        SetForegroundWindow(process.MainWindowHandle);
                    }
                // Cleared so OnExit does not release a mutex this process never acquired.
                _InstanceMutex = null;
                Environment.Exit(0);
                return;
            }
            IsStartedAsUninstaller = true;
            if (File.Exists("XMLOverride.xml"))
            {
                // This absolute path replaces the URL template; SpashWindow recognises it by its
                // file name and reads the file from disk.
                Services.StateService.XMLURL = Directory.GetCurrentDirectory() + "\\XMLOverride.xml";
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (null != _InstanceMutex)
                _InstanceMutex.ReleaseMutex();

            base.OnExit(e);
        }

        private void Application_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Services.StateService.MainWindow != null)
            {
                Services.StateService.MainWindow.OpenErrorPrompt(Services.ResourceService.GetString("UnknownError"), true);
            }
            else
            {
                System.Windows.MessageBox.Show(Services.ResourceService.GetString("UnknownError"));
                this.Shutdown();
                Environment.Exit(0);
            }
        }

    }
}
