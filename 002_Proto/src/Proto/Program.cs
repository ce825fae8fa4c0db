/*
 * Entry point: hands off to an already running instance and exits, or else sets up threading,
 * visual styles and the engine with a new main form, and then runs the message loop.
 */
using System;
using System.Windows.Forms;
using Proto.Core.Sys;
using Proto.Core.OS;
using System.Threading;
using Proto.Core;
using System.Security.Permissions;

namespace Proto {
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    static class Program {
        [STAThreadAttribute]
        static void Main(string[] parameters) {
            Engine.OS = new Windows32();

            if (Engine.OS.IsActiveInstanceRunning()) {
                Engine.OS.ShowActiveInstance();
                return;
            }

            // Raises the minimum worker and completion-port threads to 20 so pooled work starts
            // without ramp-up delay.
            ThreadPool.SetMinThreads(20, 20);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Engine.Initialize(parameters, new MainForm());

            Engine.OS.InitializeStuffForProto();
            Application.Run(GuiManager.MainWindow);
        }
    }
}
