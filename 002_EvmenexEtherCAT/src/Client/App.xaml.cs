/*
 * Enforces a single running instance: startup creates a named system mutex, and if another process
 * already created it, the window titled "Node Master Studio" is restored and brought forward
 * before this process exits.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.TextFormatting;

namespace Evmenex.EtherCAT.Client
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private const string LockID = "49E636B4-4953-431B-88D8-2A862E3E5986";

        /// <summary>
        /// Held in a field so the named mutex stays referenced while the application runs.
        /// </summary>
        private System.Threading.Mutex appLock;
        protected override void OnStartup(StartupEventArgs e)
        {
            ViewDispatcher.Initialize(this.Dispatcher);
            // Called before base.OnStartup, so a second instance exits before the Startup event
            // fires.
            CheckRunningInstance();
            base.OnStartup(e);
        }

        void CheckRunningInstance()
        {
            bool newer;
            appLock = new System.Threading.Mutex(true, LockID, out newer);
            // newer is false when the mutex name already existed, meaning another instance holds
            // it.
            if (newer)return;

            IntPtr hWnd = FindWindow(null, "Node Master Studio");
            if (hWnd != IntPtr.Zero)
            {
                ShowWindow(hWnd, 9);
                SetForgroundWindow(hWnd);
            }
            // If no matching window was found, the process still exits.
            Environment.Exit(0);
        }

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern bool ShowWindow(IntPtr hwnd, System.Int32 cmdShow);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
        internal static extern bool SetForgroundWindow(IntPtr hwnd);
    }
}
