/*
 * Stand-in for the Windows shell's context menu of files (the ShellContextMenu library over shell32's
 * IContextMenu), only what Proto calls: PopupMenu(paths, owner, x, y) shows a menu at the point and
 * waits until it closes. Its one command, Open, runs each path with the desktop's opener (xdg-open).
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

        /// <summary>
        /// None when the menu closes with no command, SUCCESS when Open ran every path, Unknown when
        /// one of them could not be opened.
        /// </summary>
        public ContextMenuResult PopupMenu(List<string> paths, IntPtr hwnd, int x, int y)
        {
            var result = ContextMenuResult.None;
            using (var menu = new ContextMenuStrip())
            {
                menu.Items.Add("Open", null, (s, e) =>
                {
                    result = ContextMenuResult.SUCCESS;
                    foreach (string path in paths)
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo("xdg-open", "\"" + path + "\"") { UseShellExecute = false });
                        }
                        catch (Exception)
                        {
                            result = ContextMenuResult.Unknown;
                        }
                    }
                });
                menu.Show(new Point(x, y));
                while (menu.Visible)
                    Application.DoEvents();
                Application.DoEvents();
            }
            return result;
        }
    }
}
