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
            menu.Show(new Point(x, y));
            // like the shell's menu, answers once it has closed: SUCCESS when Open ran, None when nothing was chosen
            while (!closed)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            menu.Dispose();
            return result;
        }
    }
}
