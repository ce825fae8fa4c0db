/*
 * Handles the tray icon, context menu, focus, drag-and-drop and mouse input of the borderless main
 * form. Mouse-down records the grab offset and the screen position. Moving with the left button
 * drags the window by that offset, and dragging with the right button starts a drag-and-drop of
 * the focused tab's data. Mouse-up compares the pointer with the recorded position, so only an
 * unmoved press counts as a click; it goes to a job in the bottom bar if one is hit, otherwise to
 * the focused tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Core {
    public partial class MainForm {
        private void toggleVisibilityToolStripMenuItem_Click(object sender, EventArgs e) {
            GuiManager.ToggleProtoVisibility();
        }

        private void checkForUpdateToolStripMenuItem_Click(object sender, EventArgs e) {
            Engine.CheckForNewerVersion();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
            Engine.ExitProto(null);
        }

        private void Form1_Deactivate(object sender, EventArgs e) {
            if (ProtoModule.HideOnLostFocus)
                GuiManager.IsProtoVisible = false;
            else Opacity = ProtoModule.WindowOpacity*0.9f*0.01f;
        }

        private void MainForm_Activated(object sender, EventArgs e) {
            if (Opacity != ProtoModule.WindowOpacity*0.01f) 
                Opacity = (ProtoModule.WindowOpacity*0.01f);
        }

        private void notifyIcon1_MouseUp(object sender, MouseEventArgs args) {
            if (args.Button == MouseButtons.Left && !GuiManager.IsProtoVisible)
                GuiManager.IsProtoVisible = true;
        }

        private void Form1_DragOver(object sender, DragEventArgs e) {
            // The focused tab alone decides what a drag over the window may drop.
            Engine.FocusedTab.CanHandleDrop(e);
        }

        private void Form1_DragDrop(object sender, DragEventArgs e) {
            Engine.FocusedTab.HandleDrop(e);
        }

        private void Form1_MouseDown(object sender, MouseEventArgs e) {
            // Stored negated, so adding it to the screen pointer gives the form location: a press
            // at client (30,10) with the pointer at (500,300) places the form at (470,290).
            ptOffset = new Point(-e.X, -e.Y);
            mouseLocationOnDown = MousePosition;
        }

        private void Form1_MouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                Point newLocation = MousePosition;
                newLocation.Offset(ptOffset.X, ptOffset.Y);
                Location = newLocation;
            } else if (e.Button == MouseButtons.Right) {
                object data = Engine.FocusedTab.GetDataForDragAndDrop();
                if (data != null) DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }
        protected override void OnActivated(EventArgs e) {
            // Opens the gate checked in SetVisibleCore; until the first activation the form cannot
            // be shown.
            canChangeVisibility = true;
            base.OnActivated(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            if (MouseButtons == MouseButtons.Right) {
                // With the right button held, wheel up goes to the previous tab and wheel down to
                // the next.
                if (e.Delta > 0) Engine.GoToPrevTab();
                else Engine.GoToNextTab();
            } else Engine.FocusedTab.MouseWheelMove(e.Delta);

            base.OnMouseWheel(e);
            GuiManager.RefreshMainWindow();
        }

        private void MainForm_MouseDoubleClick(object sender, MouseEventArgs e) {
            Engine.FocusedTab.MouseDobuleClick(e.Button, e.X, e.Y, e.Clicks);
            GuiManager.RefreshMainWindow();
        }

        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left)
                GuiManager.IsProtoVisible = true;
        }

        private void hideOnFocusLostToolStripMenuItem_Click(object sender, EventArgs e) {
            ProtoModule.HideOnLostFocus = !ProtoModule.HideOnLostFocus;
            // Marks the Proto module's settings as dirty so they are written on the next save.
            ModuleManager.GetModule("Proto").SettingsNeedSaving = true;
            hideOnFocusLostToolStripMenuItem.Checked = ProtoModule.HideOnLostFocus;
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e) {
            // A press that moved the window is a drag, not a click, and is ignored.
            if (MousePosition == mouseLocationOnDown) {
                if (e.Button == MouseButtons.Left) {
                    Job job = GetJobUnderMouse(e.X, e.Y);
                    if (job != null) {
                        job.Clicked(e.X, e.Y);
                        return;
                    }
                }

                // needed for clicking scrollwheel
                Engine.FocusedTab.MouseDown(e.Button, e.X, e.Y, e.Clicks);
                GuiManager.RefreshMainWindow();
            }
        }

        private Job GetJobUnderMouse(int x, int y) {
            Rectangle mainWindowRect = GuiManager.GetMainWindowRect();

            // Same slots as the job icons, 100 px wide every 105 px from x = 4: x = 120 gives
            // (116)/105 = 1, the second job.
            int width = 100, height = 14;
            int top = mainWindowRect.Height - height - 10;
            
            int jobIndex = (x - 4) / (width + 5);
            Job[] jobs = JobManager.Jobs;
            // Indexes beyond the job count or points above the bar return null.
            if (jobs.Length > jobIndex && y > top) {
                return jobs[jobIndex];
            }
            return null;
        }

        private void MainForm_LocationChanged(object sender, EventArgs e) {
        }
    }
}
