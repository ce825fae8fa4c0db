/*
 * Shows file search results as a tab built on FileView, where a prompt collects a pattern and
 * search engine and a background job fills the shared element list. The entry methods store either
 * paths or earlier results, then open a SearchPrompt whose confirm callback builds and starts the
 * job, and whose cancel callback closes the tab. The job thread and UI methods share elementList,
 * so each access to it goes through its SyncObject lock. Results survive sessions as serialized
 * XML, and navigation, copy, move, create and drop actions do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager;

namespace Proto.Plugins.FileSearch
{
   internal class SearchView : FileView
   {
      /// <summary>
      /// Passed by ref into the search engine, which updates them while searching, and read
      /// afterwards for the completion messages.
      /// </summary>
      private volatile int _fileCount;
      private volatile int _dirCount;
      /// <summary>
      /// When non-null, HandleSearchChoice refines these earlier results with SearchInSearch
      /// instead of searching _searchPaths.
      /// </summary>
      private ListElement[] _itemsToQuery;
      private string[] _searchPaths;
      private Job _job;
      /// <summary>
      /// Filled once by the static constructor; the entry methods pick engines by index (0
      /// NormalSearch, 1 SearchInFiles, 2 RegexSearch), so reordering GetSearchPlugins changes
      /// which engine each one preselects.
      /// </summary>
      internal static List<ISearchForFile> Plugins;
      private string tabName;
      private string _whatToFind;

      public override string Name => tabName;

      public override bool SavesSession => true;

      public override bool GoBackToPrevTab => true;

      static SearchView()
      {
         Plugins = new List<ISearchForFile>();
         GetSearchPlugins();
      }

      public SearchView()
      {
         _fileCount = 0;
         _dirCount = 0;
         elementList = new SearchElementList();
         cmdLine     = new CommandLine();

         tabName = "Search";

         // The FileManager module is asked for its coloring through the message, and coloring is
         // enabled only when the reply carries a value in Parameters[0].
         Message msg = new Message("GetFileColoring", null, null);
         Engine.SendMessageToModule("FileManager", msg);
         elementList.ExtensionColors = msg.Parameters[0] as ExtColorCollection;
         elementList.UseColors       = msg.Parameters[0] != null;
      }

      ~SearchView()
      {
         // Kills a still-running job when the view is finalized.
         Stop();
      }

      public override void FocusChanged(bool isFocused)
      {
         base.FocusChanged(isFocused);
         // Takes the coloring state from UseColoring each time focus changes.
         elementList.UseColors = UseColoring;
      }

      private static void GetSearchPlugins()
      {
         Plugins.Add(new NormalSearch());
         Plugins.Add(new SearchInFiles());
         Plugins.Add(new RegexSearch());
         Plugins.Add(new RegexInFiles());
         Plugins.Add(new TagSearch());
      }

      /// <summary>
      /// Each entry method stores its input and opens a prompt preselecting an engine; confirming
      /// runs HandleSearchChoice, cancelling closes the tab.
      /// </summary>
      public void SearchInSearch(ListElement[] items)
      {
         _itemsToQuery = items;
         new SearchPrompt(this, Plugins[0], HandleSearchChoice, CloseView);
      }

      public void SearchIn(string[] paths)
      {
         _searchPaths = paths;
         new SearchPrompt(this, Plugins[0], HandleSearchChoice, CloseView);
      }

      public void SearchInsideFiles(string[] paths)
      {
         _searchPaths = paths;
         new SearchPrompt(this, Plugins[1], HandleSearchChoice, CloseView);
      }

      public void SearchWithRegexIn(string[] paths)
      {
         _searchPaths = paths;
         new SearchPrompt(this, Plugins[2], HandleSearchChoice, CloseView);
      }

      private void HandleSearchChoice(IPrompt prompt)
      {
         // The pattern and engine are read from the prompt at confirm time, not from the
         // preselected plugin.
         var currentPrompt = prompt as SearchPrompt;
         _whatToFind = currentPrompt.Value;
         ISearchForFile search = currentPrompt.SearchEngine;
         _job = new Job(Module.Name, $"Search: {_whatToFind}", search.Name,
                      (job) => {
                         try
                         {
                            // Installs a one-shot callback so the first result's path appears in
                            // Message; it clears itself so later additions leave Message alone.
                            lock(elementList.SyncObject)
                            {
                               var searchList = elementList as SearchElementList;
                               searchList.FirstElementAdded = () => {
                                  lock(elementList.SyncObject)
                                  {
                                     Message = elementList.GetElementAt(0).Path;
                                     searchList.FirstElementAdded = null;
                                  }
                               };
                            }
                            SetTabName(_whatToFind);
                            var watch = new Stopwatch();
                            watch.Start();
                            // Earlier results take precedence over paths when both were set.
                            if(_itemsToQuery != null)
                            {
                               search.SearchInSearch(_itemsToQuery, _whatToFind, ref _fileCount, ref _dirCount,
                                                     elementList);
                            }
                            else
                            {
                               search.Search(_searchPaths, _whatToFind, ref _fileCount, ref _dirCount, elementList);
                            }
                            watch.Stop();
                            // For example 12 files and 3 directories gives "12 files, 3 dirs
                            // found".
                            Message = $"{_fileCount} files, {_dirCount} dirs found";
                            Engine.Message =
                               $"Search completed: {_fileCount} files, {_dirCount} dirs found. {watch.ToLongElapsedString()}";
                         }
                         catch(OperationCanceledException)
                         {
                            Engine.Message = "Search canceled";
                         }
                         catch(ThreadAbortException)
                         {
                            Engine.Message = "Search canceled";
                         }
                         catch(Exception e)
                         {
                            Engine.Message = $"Error while searching: {e.Message}";
                         }
                      });
         JobManager.StartNewJob(_job);
      }

      private void SetTabName(string whatToFind)
      {
         tabName = $"Search results '{whatToFind}'";
      }

      public void Stop()
      {
         // Clearing the field makes repeated calls from BeforeClose and the finalizer harmless.
         if(_job != null)
         {
            _job.Kill(true);
            _job = null;
         }
      }

      private void CloseView(IPrompt p = null)
      {
         Engine.CloseTab(this);
      }

      public override void BeforeClose()
      {
         Stop();
      }

      public void ClearLine()
      {
         filter   = "";
         cmdLine.Text = "";
         // Reapplies the now-empty command line text as the filter.
         lock(elementList.SyncObject)
         {
            elementList.ApplyFilter(cmdLine.Text);
         }
      }

      public override bool ProcessKey(ProtoKey key)
      {
         // The base class moves the highlight first, so the path shown afterwards is the new
         // highlighted element.
         bool result = base.ProcessKey(key);
         if(key.Key == System.Windows.Forms.Keys.Left || key.Key == System.Windows.Forms.Keys.Right ||
            key.Key == System.Windows.Forms.Keys.Up || key.Key == System.Windows.Forms.Keys.Down)
         {
            lock(elementList.SyncObject)
            {
               if(elementList.HighlightedElement != null)
                  Message = elementList.HighlightedElement.Path;
            }
         }
         return result;
      }

      public override void DrawView(Graphics g)
      {
         // Only after the job has finished with no results is the label drawn, 10 pixels above the
         // window center; otherwise the list draws normally.
         if(_job != null && _job.Finished && elementList.Count == 0)
         {
            int x = GuiManager.MainWindow.Width  / 2;
            int y = GuiManager.MainWindow.Height / 2;
            GuiManager.Layout.DrawLabel(g, "search complete: 0 items found", GuiManager.Theme.FontNames.promptValue,
                                        GuiManager.Theme.ColorNames.selected, x, y - 10, TextAlign.Center);
            return;
         }
         base.DrawView(g);
      }

      public override void SecureDelete()
      {
         DeleteSelectedStuff("SecureDelete");
      }

      void DeleteSelectedStuff(string deleteType)
      {
         // An empty selection returns without sending anything.
         var selection = SyncGetSelectedElements();
         if(selection.Count == 0)
            return;
         var selectedElements = selection.Select(e => e.Path).ToArray();
         // The delete type is sent as the message name; the reply callback takes the path array
         // from the reply and removes each matching element under the lock.
         Engine.SendMessageToModule("FileManager", deleteType, selectedElements,
                                    msg => {
                                       string[] pathsToDelete = msg.Parameters as string[];
                                       lock(elementList.SyncObject)
                                       {
                                          foreach(string path in pathsToDelete)
                                          {
                                             var elm = elementList.FindByPath(path);
                                             elementList.Remove(elm);
                                          }
                                       }
                                    });
      }

      public override void DeleteForever()
      {
         DeleteSelectedStuff("DeleteForever");
      }

      public override void DeleteToRecycleBin()
      {
         DeleteSelectedStuff("DeleteToRecycleBin");
      }

      public override object GetDataForDragAndDrop()
      {
         // absolutePath is set to "a" only for the base call and reset to empty afterwards.
         absolutePath = "a";
         var data = base.GetDataForDragAndDrop();
         absolutePath = "";
         return data;
      }

      public override void CanHandleDrop(System.Windows.Forms.DragEventArgs e)
      {
         // Drops onto a results tab are always refused.
         e.Effect = System.Windows.Forms.DragDropEffects.None;
      }

      public override void HandleDrop(System.Windows.Forms.DragEventArgs e)
      {
         e.Effect = System.Windows.Forms.DragDropEffects.None;
      }

      /// <summary>
      /// These operations do nothing in a results tab.
      /// </summary>
      public override void GoToDir(string dir) {}

      public override void Copy() {}

      public override void Move() {}

      public override void CreateDir() {}

      public override void CreateEmptyFile() {}

      public override void CreateLinkHere() {}

      public override void GoUp() {}

      public override void GoToDirFromClipboard() {}

      public override void OpenCommandLineHere() {}

      internal override void RefreshDirContent() {}

      public override void RegexRename()
      {
         base.RegexRename();
      }

      public override void SaveSession(XmlTextWriter writer)
      {
         // The pattern is stored as an attribute so LoadSession can rebuild the tab name.
         writer.WriteAttributeString("whatToFind", _whatToFind);
         List<ListElement> items;
         lock(elementList.SyncObject)
         {
            // Copying under the lock lets serialization run without holding it.
            items = new List<ListElement>(elementList.Elements);
         }
         XmlSerializer xs = new XmlSerializer(typeof(List<ListElement>));
         xs.Serialize(writer, items);
      }

      public override void LoadSession(System.Xml.XmlNode node)
      {
         // A missing node or one with no children closes the tab rather than showing an empty
         // result set.
         if(node == null || node.ChildNodes.Count == 0)
         {
            CloseTab();
            return;
         }
         bool set = false;
         _whatToFind = Utils.SetFromAttribute<string>(node, "whatToFind", "", ref set);
         SetTabName(_whatToFind);
         // The inner XML is the List<ListElement> written by SaveSession.
         StringReader sr = new StringReader(node.InnerXml);
         XmlSerializer xs = new XmlSerializer(typeof(List<ListElement>));
         elementList.Clear();
         var elements = (List<ListElement>)xs.Deserialize(sr);
         elementList.AddRange(elements);
         // Reapplies an empty filter after the elements are replaced.
         elementList.ApplyFilter("");
      }

      public override void DuplicateTab() {}

      public override void ExecuteElm()
      {
         ListElement element;
         lock(elementList.SyncObject)
         {
            // The highlighted element is read under the lock, then used outside it.
            element = elementList.HighlightedElement;
         }
         if(element == null)
            return;
         // Files run through the base class; any other element type opens a FileManager tab at its
         // location.
         if(element.Type == ListElementType.File)
         {
            base.ExecuteElm();
            return;
         }
         Engine.SendMessageToModule("FileManager", "OpenTabGoToLocation", element.Path);
      }

      public override void ToggleColoring()
      {
         lock(elementList.SyncObject)
         {
            // The flip happens under the lock because the job thread may be drawing into the list.
            elementList.UseColors = !elementList.UseColors;
         }
         if(UseColoring)
            Engine.Message = "File type coloring turned on";
         else
            Engine.Message = "File type coloring turned off";
      }

      public override void Extract() {}

      /// <summary>
      /// Sends the selected results, or all results when nothing is selected, to the FileSearch
      /// module to search within them.
      /// </summary>
      public override void Find()
      {
         ListElement[] dirsToSearch;
         lock(elementList.SyncObject)
         {
            dirsToSearch = elementList.GetSelectedElements().ToArray();
            if(dirsToSearch.Length == 0)
               dirsToSearch = elementList.Elements.ToArray();
         }
         Engine.SendMessageToModule("FileSearch", "FindInSearch", dirsToSearch);
      }
   }
}
