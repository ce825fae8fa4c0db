/*
 * Painting, keys, closing, showing and global hotkeys for the main form, each handed on to the
 * engine or GUI manager. Paint draws through GuiManager with the focus state, keys are wrapped as
 * ProtoKey for Engine, and closing saves everything and stops the threads.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Sys;
using Proto.Core.Utilities;

namespace Proto.Core {
    public partial class MainForm {

        private void Form1_Paint(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;
            GuiManager.DrawProtoMainWnd(g, Focused);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
                ProtoKey pk = new ProtoKey(e.KeyData);
                Engine.ProcessKey(pk);
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e) {
            IsClosed = true;
            Engine.SaveEverythingKillThreads();
        }

        private void Form1VisibleChanged(object sender, EventArgs e) {
            if (Visible) {
                BringToFront();
                // TopMost is set only without a debugger, so the window does not cover it while
                // debugging.
                if (!Debugger.IsAttached) TopMost = true;
                Focus();
                Activate();
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m) {
            base.WndProc(ref m);

            // The hotkey id arrives in WParam; ids with no registered action are ignored.
            if (m.Msg == WindowsShell.WM_HOTKEY) {
                if (GlobalHotkeyManager.Actions.ContainsKey(m.WParam.ToInt32()))
                    GlobalHotkeyManager.Actions[m.WParam.ToInt32()]();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                notifyIcon1.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
