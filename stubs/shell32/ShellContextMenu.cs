/*
 * Stand-in for ShellContextMenu (an outside library that shows the Windows shell's context menu
 * of files through shell32's IContextMenu). Here the menu has the one verb every desktop has:
 * Open, which runs the files with the desktop's opener (xdg-open through Process.Start).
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
            SUCCESS,
            ERROR_UNSUPPORTED_CONTEXT_MENU_ACTION,
            ERROR
        }

        public ContextMenuResult PopupMenu(List<string> files, IntPtr hwnd, int x, int y)
        {
            if (files == null || files.Count == 0)
                return ContextMenuResult.ERROR;
            var menu = new ContextMenuStrip();
            menu.Items.Add("Open", null, (s, e) =>
            {
                foreach (string f in files)
                    Process.Start(f);
            });
            menu.Show(new Point(x, y));
            return ContextMenuResult.SUCCESS;
        }
    }
}
