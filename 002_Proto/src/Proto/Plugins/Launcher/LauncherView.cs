using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.Launcher
{
    /// <summary>
    /// The programs index of LauncherModule: typing filters it, Return runs the highlighted link (with
    /// the files handed over from the file manager, if any); the text last used for a link highlights
    /// that link again ("magic"), and files to open highlight the program linked to their extension.
    /// </summary>
    public class LauncherView : Tab
    {
        public ElementList elementList;
        protected CommandLine cmdLine;
        private string[] filesToOpenWith;

        public override string Name { get { return "Launcher"; } }
        public override bool SavesSession { get { return false; } }
        public override bool GoBackToPrevTab { get { return true; } }

        private LauncherModule Launcher { get { return Module as LauncherModule; } }

        public LauncherView() : base()
        {
            cmdLine = new CommandLine();
            elementList = new ElementList();
            lock (elementList.SyncObject)
            {
                elementList.AddRange(Launcher.Elements);
                elementList.ApplyFilter("");
            }
        }

        /// <summary>
        /// Files to pass to the program chosen next (Return, shift Return); ctrl L links their extension
        /// to the highlighted program.
        /// </summary>
        public void SetFilesToOpenWith(string[] files)
        {
            filesToOpenWith = files;
            Message = String.Format("Open with: {0}", string.Join(", ", files.Select(f => PathOperator.GetName(f)).ToArray()));
            lock (elementList.SyncObject)
            {
                HighlightAppropriateProgram();
            }
        }

        public void HighlightAppropriateProgram()
        {
            string link;
            if (cmdLine.Text == "" && filesToOpenWith != null && filesToOpenWith.Length > 0)
            {
                string ext = PathOperator.GetExtension(filesToOpenWith[0]).ToLower();
                var viewer = Launcher.Viewers.FirstOrDefault(v => v.Value.Any(e => e.ToLower() == ext));
                if (viewer.Key != null)
                    elementList.HighlightElementExactly(viewer.Key, false);
            }
            else if (Launcher.MostlyUsed.TryGetValue(cmdLine.Text.ToLower(), out link))
            {
                int index = elementList.VisibleElements.FindIndex(e => e.Path == link);
                if (index != -1)
                    elementList.HighlightElement(index);
            }
        }

        //Keyword: OpenLink
        public void OpenLink()
        {
            ListElement l = elementList.HighlightedElement;
            if (l == null)
                return;
            if (cmdLine.Text != "")
            {
                Launcher.MostlyUsed[cmdLine.Text.ToLower()] = l.Path;
                Module.SettingsNeedSaving = true;
            }
            if (Run(l, filesToOpenWith))
                Done();
        }

        //Keyword: OpenForEach
        public void OpenForEach()
        {
            bool ran = false;
            foreach (ListElement l in elementList.SelectedElements)
            {
                if (filesToOpenWith == null)
                    ran |= Run(l, null);
                else
                    foreach (string file in filesToOpenWith)
                        ran |= Run(l, new[] { file });
            }
            if (ran)
                Done();
        }

        //Keyword: OpenFilesFromClipboardWith
        public void OpenFilesFromClipboardWith()
        {
            string[] files = Engine.OS.ClipboardGetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (files.Length == 0)
            {
                Engine.Message = "No files in the clipboard";
                return;
            }
            SetFilesToOpenWith(files);
            OpenLink();
        }

        //Keyword: ShowAllPrograms
        public void ShowAllPrograms()
        {
            lock (elementList.SyncObject)
            {
                elementList.ApplyFilter("");
            }
        }

        //Keyword: Delete
        public void Delete()
        {
            ListElement l = elementList.HighlightedElement;
            if (l == null)
                return;
            Launcher.ExcludedLinks.Add(l.Path);
            Launcher.RemoveLink(l.Path);
            Module.SettingsNeedSaving = true;
            Engine.Message = String.Format("'{0}' left out of the index", l.Name);
        }

        //Keyword: Rename
        public void Rename()
        {
            ListElement l = elementList.HighlightedElement;
            if (l == null)
                return;
            var p = new Prompt(this, "Please provide new link name: ", l.Name,
                               prompt => RenameLink(l, (prompt as Prompt).Value.Trim()));
            p.TextInBackground = "rename";
        }

        private void RenameLink(ListElement l, string name)
        {
            string oldPath = l.Path;
            // the new path is set first, so the watcher's news of the move finds nothing to change
            if (PathOperator.GetExtension(oldPath).ToLower() == "lnk")
                l.Path = PathOperator.GetParentDirPath(oldPath) + name + ".lnk";
            try
            {
                if (l.Path != oldPath)
                    File.Move(oldPath, l.Path);
            }
            catch (Exception e)
            {
                l.Path = oldPath;
                Engine.Message = String.Format("Couldn't rename link: {0}", e.Message);
                return;
            }
            l.Name = name;
            foreach (var key in Launcher.MostlyUsed.Keys.Where(k => Launcher.MostlyUsed[k] == oldPath).ToList())
                Launcher.MostlyUsed[key] = l.Path;
            lock (elementList.SyncObject)
            {
                elementList.Sort();
            }
            Module.SettingsNeedSaving = true;
        }

        //Keyword: RebuildIndex
        public void RebuildIndex()
        {
            Engine.SendMessageToModule(Module.Name, "RebuildIndex");
        }

        //Keyword: LinkExtensionToProgram
        public void LinkExtensionToProgram()
        {
            ListElement l = elementList.HighlightedElement;
            if (l == null || filesToOpenWith == null)
            {
                Engine.Message = "Choose files to open first (ctrl Return in a file tab)";
                return;
            }
            string[] extensions;
            if (!Launcher.Viewers.TryGetValue(l.Name, out extensions))
                extensions = new string[0];
            Launcher.Viewers[l.Name] = extensions.Union(filesToOpenWith.Select(f => PathOperator.GetExtension(f).ToLower())
                                                                       .Where(e => e != "")).ToArray();
            Module.SettingsNeedSaving = true;
            Engine.Message = String.Format("{0} opens: {1}", l.Name, string.Join(", ", Launcher.Viewers[l.Name]));
        }

        //Keyword: ClearLine
        public void ClearLine()
        {
            cmdLine.Text = "";
            lock (elementList.SyncObject)
            {
                elementList.ApplyFilter("");
                HighlightAppropriateProgram();
            }
        }

        //Keyword: CopyPath
        public void CopyPath()
        {
            Engine.OS.ClipboardSetText(string.Join(Environment.NewLine, elementList.SelectedElements.Select(l => l.Path).ToArray()));
        }

        //Keyword: CopyName
        public void CopyName()
        {
            Engine.OS.ClipboardSetText(string.Join(Environment.NewLine, elementList.SelectedElements.Select(l => l.Name).ToArray()));
        }

        //Keyword: GetInfo
        public void GetInfo()
        {
            ListElement l = elementList.HighlightedElement;
            if (l == null)
                return;
            var link = new IWshRuntimeLibrary.WshShell().CreateShortcut(l.Path) as IWshRuntimeLibrary.IWshShortcut;
            Engine.Message = String.Format("{0} -> {1} {2}", l.Path, link.TargetPath, link.Arguments);
        }

        public virtual void OpenExplorerContextMenu()
        {
            if (elementList.Count == 0)
            {
                return;
            }

            List<string> paths = elementList.SelectedElements.Select(l => l.Path).ToList();
            ShellContextMenu.ShellContextMenu scm = new ShellContextMenu.ShellContextMenu();
            ShellContextMenu.ShellContextMenu.ContextMenuResult result = scm.PopupMenu(paths, GuiManager.MainWindow.Handle, GuiManager.MainWindow.Location.X, GuiManager.MainWindow.Location.Y);

            if (result != ShellContextMenu.ShellContextMenu.ContextMenuResult.SUCCESS &&
                result != ShellContextMenu.ShellContextMenu.ContextMenuResult.ERROR_UNSUPPORTED_CONTEXT_MENU_ACTION)
            {
                GuiManager.ToggleProtoVisibility();
            }
        }

        // runs the link with the files as its arguments
        private bool Run(ListElement l, string[] files)
        {
            try
            {
                var pi = new ProcessStartInfo(l.Path, files == null ? "" : string.Join(" ", files.Select(f => "\"" + f + "\"").ToArray()));
                pi.WorkingDirectory = PathOperator.GetParentDirPath(l.Path);
                Process.Start(pi);
                return true;
            }
            catch (Exception e)
            {
                Engine.Message = String.Format("Couldn't run link {0}: {1}", l.Name, e.Message);
                Engine.PlayErrorSound();
                return false;
            }
        }

        // after a run: the line and the files are cleared and Proto steps aside
        private void Done()
        {
            filesToOpenWith = null;
            Message = "";
            ClearLine();
            GuiManager.IsProtoVisible = false;
            Engine.CloseTab(this);
        }

        public override void MouseWheelMove(int delta)
        {
            elementList.MouseWheelMove(delta);
        }

        public override void MouseDown(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            elementList.MouseDown(mouseButtons, x, y, clicks);
        }

        public override void MouseDobuleClick(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            OpenLink();
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
            {
                return true;
            }

            lock (elementList.SyncObject)
            {
                bool processed = elementList.ProcessKey(key);
                if (!processed)
                {
                    processed = cmdLine.ProcessKey(key);
                    if (processed)
                    {
                        elementList.ApplyFilter(cmdLine.Text);
                        HighlightAppropriateProgram();
                    }
                }
                return processed;
            }
        }

        public override void DrawView(Graphics g)
        {
            cmdLine.DrawCommandLine(g);
            lock (elementList.SyncObject)
            {
                elementList.Draw(g);
            }
        }
    }
}
