/*
 * Implements IOsWrapper for Windows through user32 and dwmapi P/Invoke and the WinForms clipboard.
 * Another running instance is detected by process name, skipping ones whose title says they are
 * exiting, or failing that by a window titled "Proto", and that window is brought up with
 * ShowWindow. Every clipboard call is run on the main window's thread through InvokeIfRequired.
 * IsAeroEnabled reports DWM composition, and the taskbar progress and initialization members do
 * nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using Proto.Core.ShowWindow;
using System.Diagnostics;

namespace Proto.Core.OS
{
    class Windows32 : IOsWrapper
    {
        #region Imports

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        static extern bool ShowWindow(IntPtr hWnd, Int32 nCmdShow);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("dwmapi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        public static extern int DwmIsCompositionEnabled(out Boolean enabled);

        #endregion

        /// <summary>
        /// Used both as the process name to look for and as the window title to find.
        /// </summary>
        string protoName = "Proto";

        public bool IsActiveInstanceRunning()
        {
            var processes = Process.GetProcessesByName(protoName);
            foreach (var process in processes)
            {
                // Skips this process and any instance whose window title contains "exiting" in any
                // letter case, since that one is shutting down.
                if (process.Id != Process.GetCurrentProcess().Id)
                    if (!(process.MainWindowTitle ?? "").ToLower().Contains("exiting"))
                        return true;
            }

            // under Mono another Proto runs as a "mono" process: its window, titled "Proto" until it exits, tells
            return FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, protoName) != IntPtr.Zero;
        }

        public void ShowActiveInstance()
        {
            // With no parent and a null class, this matches a top-level window titled exactly
            // "Proto"; if none is found the handle is IntPtr.Zero.
            IntPtr formHandle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, null, protoName);

            ShowWindow(formHandle, (int)EShowWindow.SW_SHOWNORMAL);
        }

        public string GetComputerName()
        {
            return Environment.MachineName;
        }

        public void ClipboardSetText(string text)
        {
            // Clipboard.SetText throws on null or empty text, so those inputs clear the clipboard
            // instead.
            if (string.IsNullOrEmpty(text))
            {
                ClipboardClear();
                return;
            }

            InvokeIfRequired(() => Clipboard.SetText(text));
        }

        public void ClipboardSetImage(Image i)
        {
            InvokeIfRequired(() => Clipboard.SetImage(i));
        }

        public string ClipboardGetText()
        {
            string s = "";
            // Control.Invoke waits for the delegate to finish, so s holds the clipboard text
            // before it is returned.
            InvokeIfRequired(() => s = Clipboard.GetText());
            return s;
        }

        public void ClipboardClear()
        {
            InvokeIfRequired(() => Clipboard.Clear());
        }

        public bool ClipboardContainsText()
        {
            bool b = false;
            InvokeIfRequired(() => b = Clipboard.ContainsText());
            return b;
        }

        /// <summary>
        /// The WinForms clipboard needs an STA thread, so calls from worker threads are sent to the
        /// main window's UI thread.
        /// </summary>
        static void InvokeIfRequired(Action a)
        {
            if (GuiManager.MainWindow.InvokeRequired)
            {
                GuiManager.MainWindow.Invoke(a);
                return;
            }
            a();
        }

        public void InitializeStuffForProto()
        {
        }

        public void ShowProgressInTaskbar(uint percentage)
        {
        }

        public void StopProgressInTaskbar()
        {
        }

        public bool IsAeroEnabled()
        {
            // Major version above 5 means Vista or later, where dwmapi.dll exists; older systems
            // return false without calling it.
            if (Environment.OSVersion.Version.Major > 5)
            {
                bool enabled;
                DwmIsCompositionEnabled(out enabled);
                return enabled;
            }
            return false;
        }
    }
}
