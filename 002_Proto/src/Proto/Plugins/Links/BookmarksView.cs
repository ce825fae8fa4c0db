/*
 * Lists bookmarked paths held by BookmarksModule in a tab, filters them by what is typed on a
 * command line, and opens, renames or deletes them. The ElementList comes from the module, so the
 * constructor clears any filter it still carries, and edits mark the module's settings for saving.
 * Keys go first to the base Tab, then to the list, then to the command line, and only keys the
 * command line accepts refilter the list. Opening resolves names through the module's sysDirs
 * table, hands directories to the FileManager module and starts files through the shell.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Proto.Core;
using System.Drawing;
using Proto.Core.Utilities;
using Proto.Core.Controls;
using System.Diagnostics;
using System.IO;
using ShellContextMenu;

namespace Proto.Plugins.Links
{	
	public class BookmarksView : Tab
	{
		/// <summary>
		/// Taken from the owning BookmarksModule rather than created here, so edits land in the
		/// module's list.
		/// </summary>
		public ElementList elementList;
        protected CommandLine cmdLine;

		public override string Name              { get { return "Bookmarks"; } }
		public override bool SavesSession       { get { return false; } }
        public override bool GoBackToPrevTab    { get { return false; } }
		
		public BookmarksView() : base()
		{
            cmdLine      = new CommandLine();
            elementList  = (Module as BookmarksModule).elementList;
            // The list belongs to the module and may still carry a filter from earlier use.
            elementList.ApplyFilter("");
		}

        //Keyword: ClearLine
        public void ClearLine()
		{
            elementList.ApplyFilter("");
            // Filter and command-line text are reset together so the visible list matches the
            // empty line.
            cmdLine.Text = "";
        }

        //Keyword: DeleteLink
        public void DeleteLink()
        {
            if (elementList.HighlightedElement != null)
            {
                // Only the highlighted element is removed, even when more are selected.
                elementList.Remove(elementList.HighlightedElement);
                Module.SettingsNeedSaving = true;
            }
        }

        //Keyword: MoveDown
        public void MoveDown()
        {
            elementList.MoveToNextElm();
            
        }
        
        //Keyword: MoveUp
        public void MoveUp()
        {
            elementList.MoveToPrevElm();
        }
        
        //Keyword: MoveLeft
        public void MoveLeft()
        {
            elementList.MoveToPrevColumn();
        }
        
        //Keyword: MoveRight
        public void MoveRight()
        {
            elementList.MoveToNextColumn();
        }
        
        //Keyword: Rename
        public void Rename()
        {
            if (elementList.HighlightedElement != null)
            {
                // Prompt calls RenameElement back with the entered value and starts from the
                // element's current name.
                Prompt p = new Prompt(this, "Please provide new link name: ", 
                    elementList.HighlightedElement.Name, RenameElement);
                p.TextInBackground = "rename";
            }
        }
        
        //function passed to Prompt
        public void RenameElement(IPrompt p)
        {
            // Applies to whichever element is highlighted when the prompt completes.
            elementList.HighlightedElement.Name = (p as Prompt).Value;
            
            // Re-sorted because the new name can change the element's place in the order.
            elementList.Sort();
            Module.SettingsNeedSaving = true;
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
            // The mouse arguments are not used; the double-click opens the current selection.
            OpenLink();
        }

        //Keyword: OpenLink
        public void OpenLink()
        {
            if (elementList.HasSelectedElements == false)
            {
                return;
            }
            foreach (ListElement l in elementList.SelectedElements)
            {                     
                BookmarksModule m     = Module as BookmarksModule;
                // Names found in the module's sysDirs table are replaced by the path stored there;
                // other elements use their own Path.
                string          fPath = (m.sysDirs.ContainsKey(l.Name) ? m.sysDirs[l.Name] : l.Path);

                if (Directory.Exists(fPath))
                {                  
                    // The FileManager module is asked by name to open a tab at this directory, and
                    // this tab then closes.
                    Engine.SendMessageToModule("FileManager", "OpenTabGoToLocation", new object[] { fPath });
                    Engine.CloseTab(this);
                }
                //if it's a file, open it with the shell
                else if (File.Exists(fPath))
                {
                    try
                    {
                        // Hidden before the launch; the catch below shows Proto again if the shell
                        // start fails.
                        GuiManager.IsProtoVisible = false;
                        ProcessStartInfo pi    = new ProcessStartInfo(fPath);
                        pi.LoadUserProfile     = true;
                        pi.WorkingDirectory    = PathOperator.GetParentDirPath(fPath);
                        Shell32.ShellExecute.Start(pi);
                        Engine.CloseTab(this);
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        GuiManager.IsProtoVisible = true;
                        // A Win32Exception from the shell start is reported as no action for this
                        // file type.
                        Engine.Message = "No action definded for this type of file";
                    }
                }
                else
                {
                    // Neither a directory nor a file, for example a removed target, so only a
                    // message is set and the loop goes on to the next selection.
                    Engine.Message = string.Format("Element '{0}' does not exist", fPath);
                }                
            }
        }
        
        public override bool ProcessKey(ProtoKey key)
        {
            // Tab-level keys win; navigation keys then go to the list, and only what it leaves
            // reaches the command line.
            if (base.ProcessKey(key))
            {
                return true;
            }
                        
            bool processed = elementList.ProcessKey(key);
            if (!processed)
            {
                processed = cmdLine.ProcessKey(key);
                if (processed)
                {
                    // The filter follows the command-line text after each key the command line
                    // accepts.
                    elementList.ApplyFilter(cmdLine.Text);
                }
            }
            
            return processed;
        }

        public override void DrawView(Graphics g)
        {
            cmdLine.DrawCommandLine(g);
            elementList.Draw(g);
        }

		public virtual void OpenExplorerContextMenu()
        {
            // Stops when the list has no elements at all.
            if (elementList.Count == 0)
            {
                return;
            }

			List<string> paths = new List<string>();
			BookmarksModule m = Module as BookmarksModule;
			foreach (ListElement l in elementList.SelectedElements)
			{
				paths.Add(m.sysDirs.ContainsKey(l.Name) ? m.sysDirs[l.Name] : l.Path);
			}
			ShellContextMenu.ShellContextMenu scm = new ShellContextMenu.ShellContextMenu();
			// The shell menu opens at the main window's top-left corner on screen.
			ShellContextMenu.ShellContextMenu.ContextMenuResult result = scm.PopupMenu(paths, GuiManager.MainWindow.Handle, GuiManager.MainWindow.Location.X, GuiManager.MainWindow.Location.Y);

			if (result == ShellContextMenu.ShellContextMenu.ContextMenuResult.SUCCESS)
			{
				// Only a successful menu command toggles Proto's visibility.
				GuiManager.ToggleProtoVisibility();
			}
        }
	}
}
