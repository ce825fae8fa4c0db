/*
 * Stand-in for the Windows shell's context menu of files (the ShellContextMenu library over shell32's
 * IContextMenu), only what Proto calls: PopupMenu(paths, owner, x, y) shows a menu at the point whose
 * one command, Open, runs each path with the desktop's opener (the ShellExecute stand-in, xdg-open).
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
            var menu = new ContextMenuStrip();
            menu.Items.Add("Open", null, (s, e) =>
            {
                foreach (string path in paths)
                    Shell32.ShellExecute.Start(new ProcessStartInfo(path));
            });
            menu.Show(new Point(x, y));
            return ContextMenuResult.SUCCESS;
        }
    }
}
