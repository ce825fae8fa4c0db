/*
 * Stand-in for the Windows shell's context menu of files (the ShellContextMenu library over shell32's
 * IContextMenu), only what Proto calls: PopupMenu(paths, owner, x, y) shows a menu at the point whose
 * one command, Open, runs each path with the desktop's opener (the ShellExecute stand-in, xdg-open),
 * and returns once the menu has closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace ShellContextMenu
{
    public class ShellContextMenu
    {
        public enum ContextMenuResult
        {
            None,
            Unknown,
            SUCCESS,
            ERROR_UNSUPPORTED_CONTEXT_MENU_ACTION
        }

        public ContextMenuResult PopupMenu(List<string> paths, IntPtr hwnd, int x, int y)
        {
            var result = ContextMenuResult.None;
            var closed = false;
            var menu = new ContextMenuStrip();
            menu.Items.Add("Open", null, (s, e) =>
            {
                result = ContextMenuResult.SUCCESS;
                foreach (string path in paths)
                    Shell32.ShellExecute.Start(new ProcessStartInfo(path));
            });
            menu.Closed += (s, e) => closed = true;
            var keys = new MenuKeys(menu);
            Application.AddMessageFilter(keys);
            menu.Show(new Point(x, y));
            // like the shell's menu, answers once it has closed: SUCCESS when Open ran, None when nothing was chosen
            while (!closed)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.RemoveMessageFilter(keys);
            // Mono keeps its keyboard capture on a menu closed from code (Escape here): released before the menu goes
            var keyboardActive = typeof(ToolStrip).GetProperty("KeyboardActive", BindingFlags.NonPublic | BindingFlags.Instance);
            if (keyboardActive != null)
                keyboardActive.SetValue(menu, false);
            menu.Dispose();
            return result;
        }

        /// <summary>
        /// While the menu is open it takes the keyboard, as the shell's does (Mono's menu leaves the keys
        /// to the window below): Escape closes it, Return runs Open, other keys go nowhere.
        /// </summary>
        private class MenuKeys : IMessageFilter
        {
            private const int WM_KEYFIRST = 0x100, WM_KEYDOWN = 0x100, WM_KEYLAST = 0x108;
            private readonly ContextMenuStrip menu;

            public MenuKeys(ContextMenuStrip menu)
            {
                this.menu = menu;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg < WM_KEYFIRST || m.Msg > WM_KEYLAST)
                    return false;
                if (m.Msg == WM_KEYDOWN && (Keys)(int)m.WParam == Keys.Escape)
                    menu.Close();
                else if (m.Msg == WM_KEYDOWN && (Keys)(int)m.WParam == Keys.Return)
                    menu.Items[0].PerformClick();
                return true;
            }
        }
    }
}
