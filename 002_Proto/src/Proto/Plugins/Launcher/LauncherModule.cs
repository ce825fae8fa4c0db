/*
 * Keeps an index of program shortcuts (.lnk files) from the Start Menu folders, the desktop and an
 * optional user links folder, and launches them. LoadSettings reads this machine's entries,
 * shortcut aliases, per-extension editors and exclusions from XML, then rebuilds the
 * FileSystemWatchers. Those watchers add and remove single entries as links appear or vanish.
 * RebuildIndex runs DoRebuilding as a background Job that rescans the folders, drops duplicates,
 * replaces Elements and refreshes every open LauncherView. Changes to Elements go through
 * synchObject, and each view's list is locked on its own SyncObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.libs.FileSearcher;

namespace Proto.Plugins.Launcher
{
    internal class LauncherModule : Core.Module
    {
        /// <summary>
        /// Holds the &lt;links&gt; nodes saved by other machines. SaveSettings writes them back
        /// unchanged, so one settings file can keep each machine's index.
        /// </summary>
        private readonly List<XmlNode> otherLinks = new List<XmlNode>();

        /// <summary>
        /// Guards Elements and otherLinks against the watcher callbacks, AddLink and the rebuild
        /// job.
        /// </summary>
        private readonly object synchObject = new object();

        /// <summary>
        /// Replaced whole by SetupFileWatcherForNewPrograms and swapped to null by DisposeWatchers.
        /// </summary>
        private List<FileSystemWatcher> watchers;
        /// <summary>
        /// The last rebuild job started. RebuildIndex kills it before starting a new one, so only
        /// one scan runs at a time.
        /// </summary>
        private Job rebuildingThread;
        /// <summary>
        /// Maps an alias typed in the launcher to a link path. RemoveLink drops every alias
        /// pointing at a deleted link.
        /// </summary>
        public Dictionary<string, string> MostlyUsed;
        /// <summary>
        /// Maps an app name, matched against an element's Name, to the file extensions it opens.
        /// </summary>
        public Dictionary<string, string[]> Viewers;
        /// <summary>
        /// The current index. DoRebuilding assigns a new list instead of editing this one in place.
        /// </summary>
        public List<ListElement> Elements;
        protected static string myLinksLocation;
        /// <summary>
        /// Link paths left out of a rebuild. They are compared by exact, case-sensitive string
        /// equality.
        /// </summary>
        internal List<string> ExcludedLinks;

        private bool IndexMenuStart;
        private bool IndexDesktop;

        private bool globalShortcut;
        /// <summary>
        /// Handle returned by Engine.RegisterSystemKey, needed to unregister the alt+Space system
        /// key.
        /// </summary>
        private int globalKeyID;

        public override string Name { get { return "AppLauncher"; } }
        public override bool Disabled { get { return false; } }
        public override string ModuleDescription { get { return "Describe AppLauncher"; } }
        public override bool AllowOnlyOneInstance { get { return true; } }
        public override Type TabType { get { return typeof (LauncherView); } }
        public override bool HasSettings { get { return true; } }

        public override string VersionNumber
        {
            get { return "0.7"; }
        }

        /// <summary>
        /// Reads back null whenever the stored folder does not exist, so callers treat a missing
        /// folder the same as an unset one.
        /// </summary>
        public static string MyLinksLocation
        {
            get
            {
                if (Directory.Exists(myLinksLocation))
                    return myLinksLocation;
                else
                    return null;
            }
            set { myLinksLocation = value; }
        }

        /// <summary>
        /// Folder for new links: the user's links folder if it exists, otherwise the user's Start
        /// Menu, or null when neither exists.
        /// </summary>
        public static string NewLinksLocation
        {
            get { return MyLinksLocation ?? MyStartMenuPath; }
        }

        public static string AllUsersStartMenuPath
        {
            get
            {
                return ExistingDirPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu));
            }
        }

        public static string MyStartMenuPath
        {
            get { return ExistingDirPath(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu)); }
        }

        public static string MyDesktopMenuPath
        {
            get { return ExistingDirPath(Environment.GetFolderPath(Environment.SpecialFolder.Desktop)); }
        }

        // a folder that does not exist (Mono gives "" for the start menus) is left out
        private static string ExistingDirPath(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path) ? PathOperator.ToProtoDirPath(path) : null;
        }

        public LauncherModule()
        {
            MostlyUsed = new Dictionary<string, string>();
            Viewers = new Dictionary<string, string[]>();
            Elements = new List<ListElement>();
            ExcludedLinks = new List<string>();
        }

        #region SETTINGS

        /// <summary>
        /// alt Space is registered twice: as an in-app global key and as a system-wide hotkey. The
        /// system hotkey's callback shows and activates the main window first, then asks this
        /// module for a new tab.
        /// </summary>
        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt Space", "AppLauncher", "CreateNewTab");
            var modifier = System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.Space;
            globalKeyID = Engine.RegisterSystemKey(modifier, () =>
                                                                 {
                                                                     if (!GuiManager.IsProtoVisible)
                                                                         GuiManager.IsProtoVisible = true;
                                                                     GuiManager.MainWindow.Focus();
                                                                     GuiManager.MainWindow.Activate();

                                                                     Engine.SendMessageToModule(Name,
                                                                                                new Message(
                                                                                                    "CreateNewTab", null, null));
                                                                 });

            KeyMappings.Add("Return", "OpenLink");
            KeyMappings.Add("shift Return", "OpenForEach");
            KeyMappings.Add("ctrl Return", "OpenFilesFromClipboardWith");
            KeyMappings.Add("Tab", "ShowAllPrograms");
            KeyMappings.Add("Delete", "Delete");
            KeyMappings.Add("ctrl R", "Rename");
            KeyMappings.Add("F5", "RebuildIndex");
            KeyMappings.Add("ctrl L", "LinkExtensionToProgram");
            KeyMappings.Add("ctrl Back", "ClearLine");
            KeyMappings.Add("ctrl C", "CopyPath");
            KeyMappings.Add("ctrl shift C", "CopyName");
            KeyMappings.Add("ctrl Space", "GetInfo");
            KeyMappings.Add("Apps", "OpenExplorerContextMenu");
            KeyMappings.Add("ctrl OemPeriod", "OpenExplorerContextMenu");
        }

        protected override void PreparePluginForUsage()
        {
            // no AppLauncher.xml yet: the defaults and watchers, and a first index
            if (!File.Exists(SettingsFile))
            {
                // An empty <settings> element has no attributes or children, so every setting
                // falls back to its default and watchers are created before the first scan.
                LoadSettings(new XmlDocument().CreateElement("settings"));
                RebuildIndex(null);
            }
        }

        protected override void LoadSettings(XmlNode file)
        {
            // Starts from the current flag and is passed by ref to each SetFromAttribute call, so
            // any of them can mark the settings as needing a save.
            var shouldSaveSettings = SettingsNeedSaving;

            globalShortcut = Proto.Core.Utilities.Utils.SetFromAttribute<bool>(file, "shortcut", "global", true,
                                                                               ref shouldSaveSettings);
            // The key was registered in RegisterDefaultKeysMapping, so turning the option off
            // means removing it again here.
            if (!globalShortcut)
                Engine.UnRegisterSystemKey(globalKeyID);

            MyLinksLocation = Proto.Core.Utilities.Utils.SetFromAttribute<string>(file, "links", "myLinks", null,
                                                                                  ref shouldSaveSettings);
            MyLinksLocation = PathOperator.ToProtoDirPath(MyLinksLocation);

            IndexMenuStart = Proto.Core.Utilities.Utils.SetFromAttribute<bool>(file, "links", "indexMenuStart", true,
                                                                               ref shouldSaveSettings);
            IndexDesktop = Proto.Core.Utilities.Utils.SetFromAttribute<bool>(file, "links", "indexDesktop", true,
                                                                             ref shouldSaveSettings);

            lock (synchObject)
            {
                Elements.Clear();

                otherLinks.Clear();
                // Only a <links> node whose machineName equals this computer's name fills
                // Elements. Nodes for other machines, or without the attribute, are kept aside for
                // saving.
                foreach (XmlNode node in file.SelectNodes("links")) {
                    var machineAttribute = node.Attributes["machineName"];
                    if (machineAttribute != null && machineAttribute.Value == Engine.OS.GetComputerName())
                    {                    
                        foreach (XmlNode elementNode in node.ChildNodes)
                        {
                            // Each child is expected to carry a path attribute. Its display name
                            // is the file name without extension, for example Notepad for
                            // C:\x\Notepad.lnk.
                            var path = elementNode.Attributes["path"].Value;
                            var le = new ListElement(Path.GetFileNameWithoutExtension(path), path, ListElementType.File);
            
                            Elements.Add(le);
                        }
                    }
                    else
                    {
                        otherLinks.Add(node);
                    }
                }
            }
			
            MostlyUsed.Clear();
            if (file["magic"] != null)
            foreach (XmlNode shortcut in file["magic"].ChildNodes)
            {
                // A repeated cmd overwrites the earlier link for that alias.
                MostlyUsed[shortcut.Attributes["cmd"].Value] = shortcut.Attributes["link"].Value;
            }

            Viewers.Clear();
            if (file["apps"] != null)
            foreach (XmlNode app in file["apps"].ChildNodes)
            {
                // Extensions may be separated by commas, spaces or both: "txt, md" gives ["txt",
                // "md"].
                string[] extensions = app.Attributes["ext"].Value.Split(new[] { ',', ' ' },
                                                                        StringSplitOptions.RemoveEmptyEntries);

                string[] apps = app.Attributes["app"].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Several <set> nodes naming the same app are merged. With app="Vim" ext="txt" and
                // then app="Vim" ext="md", Viewers["Vim"] becomes ["txt", "md"].
                foreach (string s in apps)
                {
                    if (Viewers.ContainsKey(s))
                    {
                        var ext = new List<string>(Viewers[s]);
                        ext.AddRange(extensions);

                        Viewers[s] = ext.ToArray();
                    }
                    else
                    {
                        Viewers[s] = extensions;
                    }
                }
            }

            ExcludedLinks.Clear();
            if (file["excluded"] != null)
            {
                foreach (XmlNode node in file["excluded"].ChildNodes)
                {
                    ExcludedLinks.Add(node.InnerText);
                }
            }

            SettingsNeedSaving = shouldSaveSettings;

            // The watched folders depend on the flags and links folder read above, so the watchers
            // are rebuilt after every load.
            SetupFileWatcherForNewPrograms();
        }

        private void SetupFileWatcherForNewPrograms()
        {
            DisposeWatchers();

            var created = new List<FileSystemWatcher>();

            if (IndexMenuStart)
            {
                // Start Menu folders are watched recursively. The desktop is watched at top level
                // only, matching how DoRebuilding scans it.
                created.Add(CreateWatcher(MyStartMenuPath, false));
                created.Add(CreateWatcher(AllUsersStartMenuPath, false));
            }
            if (IndexDesktop)
            {
                created.Add(CreateWatcher(MyDesktopMenuPath, true));
            }
            if (MyLinksLocation != null)
            {
                created.Add(CreateWatcher(MyLinksLocation, false));
            }
            // only the watchers that exist, and the list whole: a reload may dispose it meanwhile
            watchers = created.Where(w => w != null).ToList();
        }

        /// <summary>
        /// Returns null for a missing folder. Otherwise it returns a watcher limited to *.lnk that
        /// reports creation and deletion to this module.
        /// </summary>
        private FileSystemWatcher CreateWatcher(string path, bool topDirOnly)
        {
            if (path == null)
                return null;
            var watcher = new FileSystemWatcher();
            watcher.Path = path;            

            watcher.Created += w_Created;
            watcher.Deleted += w_Deleted;          

            watcher.EnableRaisingEvents = true;
            watcher.Filter = "*.lnk";
            watcher.IncludeSubdirectories = !topDirOnly;

            return watcher;
        }

        public override void UnloadModule()
        {
            base.UnloadModule();
            DisposeWatchers();
        }

        private void DisposeWatchers()
        {
            // taken out first, so two reloads at once never walk the same list
            var disposed = Interlocked.Exchange(ref watchers, null);
            if (disposed != null)
            {
                foreach (FileSystemWatcher watcher in disposed)
                {
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                }
                // Clears the list that was swapped out, not the field, which may already hold a
                // new list.
                disposed.Clear();
            }
        }

        private void w_Deleted(object sender, FileSystemEventArgs e)
        {
            string filePath = e.FullPath;

            RemoveLink(filePath);
        }

        /// <summary>
        /// Looks up the entry by path, ignoring case. If it is indexed, the entry is removed from
        /// Elements, from each open launcher tab and from the alias map.
        /// </summary>
        public void RemoveLink(string filePath)
        {
            lock (synchObject)
            {
                ListElement found = Elements.Find((le)=>le.Path.ToLower() == filePath.ToLower());
                if (found != null)
                {
                    Elements.Remove(found);

                    foreach (LauncherView lv in OpenedTabs.OfType<LauncherView>())
                    {
                        lock (lv.elementList.SyncObject)
                        {
                            var toRemove = lv.elementList.FindByPath(filePath);
                            lv.elementList.Remove(toRemove);
                        }
                    }

                    // Copied to a list first because removing keys while enumerating the
                    // dictionary would throw. Alias targets are compared case-sensitively.
                    foreach (var key in MostlyUsed.Keys.Where((k) => MostlyUsed[k] == filePath).ToList())
                    {
                        MostlyUsed.Remove(key);
                    }
                }
            }
        }


        private void w_Created(object sender, FileSystemEventArgs e)
        {
            string filePath = e.FullPath;
            // The event can arrive for a file that is already gone again. Only an existing file is
            // indexed.
            if (!File.Exists(filePath)) return;

            lock (synchObject)
            {
                ListElement found = Elements.Find((le) => le.Path.ToLower() == filePath.ToLower());
                // An entry already indexed, compared ignoring case, is not added twice. A new one
                // is inserted in sorted position into every open launcher tab.
                if (found == null)
                {
                    var le = new ListElement(PathOperator.GetNameWithoutExtension(filePath), filePath,
                                             ListElementType.File);
                    Elements.Add(le);

                    foreach (LauncherView lv in OpenedTabs.OfType<LauncherView>())
                    {
                        lock (lv.elementList.SyncObject)
                        {
                            lv.elementList.AddElementSorted(le);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Replaces each open launcher tab's list with the whole current index and re-runs its
        /// highlighting, all under that tab's list lock.
        /// </summary>
        private void NotifyView()
        {
            foreach (LauncherView lv in OpenedTabs.OfType<LauncherView>())
            {
                lock (lv.elementList.SyncObject)
                {
                    lv.elementList.Clear();
                    lv.elementList.AddRange(Elements);
                    lv.HighlightAppropriateProgram();
                }
            }
        }

        /// <summary>
        /// Writes, in order: the shortcut flag, this machine's &lt;links&gt;, other machines'
        /// &lt;links&gt; copied raw, aliases, editors and exclusions. The resulting XML is what
        /// LoadSettings reads back.
        /// </summary>
        protected override void SaveSettings(XmlWriter writer)
        {
            writer.WriteStartElement("shortcut");
                writer.WriteAttributeString("global", globalShortcut.ToString());
            writer.WriteEndElement();
            
            writer.WriteComment(" myLinks: a path to where you want to store links to programs (.lnk files) - if not specified Start Menu dir is taken by default ");
            writer.WriteStartElement("links");
                writer.WriteAttributeString("machineName", Engine.OS.GetComputerName());
                // myLinks is written only when it differs from the Start Menu path. Otherwise it
                // is omitted and reloads as null, and NewLinksLocation then falls back to the
                // Start Menu anyway.
                if (MyLinksLocation != null && MyLinksLocation != MyStartMenuPath)
                    writer.WriteAttributeString("myLinks", MyLinksLocation);

                writer.WriteAttributeString("indexMenuStart", IndexMenuStart.ToString());
                writer.WriteAttributeString("indexDesktop", IndexDesktop.ToString());

                foreach (ListElement element in Elements) {
                    writer.WriteStartElement("elm");
                        writer.WriteAttributeString("path", element.Path);
                    writer.WriteEndElement();
                }
            writer.WriteEndElement();

            if (otherLinks.Any()) {
                foreach (XmlNode node in otherLinks) {
                    writer.WriteRaw(node.OuterXml);
                }
            }

            writer.WriteComment(" cmd: the name that is visible in AppLauncher, link: the path to actual link (.lnk file) ");
            writer.WriteStartElement("magic");
            foreach (var shortcut in MostlyUsed)
            {
                writer.WriteStartElement("shortcut");
                writer.WriteAttributeString("cmd", shortcut.Key);
                writer.WriteAttributeString("link", shortcut.Value);

                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteComment(" app: the name of the link in AppLauncher to be launched, ext: the extension bound to the app (something like 'open with...') ");
            writer.WriteStartElement("apps");
            foreach (var viewer in Viewers)
            {
                writer.WriteStartElement("set");
                writer.WriteAttributeString("app", viewer.Key);

                // Duplicate extensions gathered while merging sets in LoadSettings are written
                // only once.
                string extensions = string.Join(",", viewer.Value.Distinct().ToArray());
                writer.WriteAttributeString("ext", extensions);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteComment(" excluded: paths that should be ignored ");
            writer.WriteStartElement("excluded");
            foreach (string link in ExcludedLinks)
            {
                writer.WriteElementString("path", link);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Parameters[0] is the path to add. A file is named without its extension, and anything
        /// else, such as a directory, by PathOperator.GetName.
        /// </summary>
        public void AddLink(Message m)
        {
            string path = m.Parameters[0] as string;
            string name;

            if (File.Exists(path))
                name = Path.GetFileNameWithoutExtension(path);
            else //it can be directory
                name = PathOperator.GetName(path);

            var elm = new ListElement(name, path, ListElementType.File);
            lock (synchObject)
            {
                // the watcher of the links folder may have indexed it already
                if (!Elements.Exists((le) => le.Path.ToLower() == path.ToLower()))
                {
                    Elements.Add(elm);

                    // Only the first open launcher tab gets the new entry. Other tabs pick it up
                    // when NotifyView next refreshes them.
                    var tabs = new List<LauncherView>(Engine.Tabs.OfType<LauncherView>());
                    if (tabs.Count > 0)
                    {
                        tabs[0].elementList.AddElementSorted(elm);
                    }
                }
            }

            // Set even when the path was already indexed.
            SettingsNeedSaving = true;

			Engine.Message = String.Format("File added to LauncherView as: '{0}'", name);
        }

        public void OpenFilesWith(Message m)
        {
            var lv = Engine.CreateNewTab(Name) as LauncherView;
            lv.SetFilesToOpenWith(m.Parameters as string[]);
        }

        public void RebuildIndex(Message m)
        {
			Engine.Message = "Rebuilding programs index";

            if (rebuildingThread != null)
                rebuildingThread.Kill(true);

            // The job body calls DoRebuilding. Killing the previous job ends in the abort or
            // cancellation handlers there.
            rebuildingThread = new Job(Name, "Rebuilding index", "desc", job => DoRebuilding(job));
            JobManager.StartNewJob(rebuildingThread);
        }

        /// <summary>
        /// Lists *.lnk files below a folder, or only in it when topOnly is set. Any failure,
        /// including a null folder from a disabled or missing location, yields an empty array so
        /// the rebuild goes on.
        /// </summary>
        private string[] CollectLinks(string dir, bool topOnly)
        {
            try
            {
                var searcher = FileSearcher.Create();
                var links =
                    searcher.GetFiles(dir, "*.lnk", (topOnly) ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories).ToArray();

                return links;
            }
            catch
            {
            }
            return new string[0];
        }

        private void DoRebuilding(Job job)
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                var links = new List<string>();

                if (IndexMenuStart)
			    {
				    // Start Menu folders are scanned recursively and the desktop at top level
				    // only.
				    links.AddRange(CollectLinks(AllUsersStartMenuPath, false));
				    links.AddRange(CollectLinks(MyStartMenuPath, false));
			    }

                if (IndexDesktop)
                {
                    links.AddRange(CollectLinks(MyDesktopMenuPath, true));
                }

                // Skipping a links folder equal to the user's Start Menu keeps the same folder
                // from being collected twice.
                if (MyLinksLocation != null && MyLinksLocation != MyStartMenuPath)
                    links.AddRange(CollectLinks(MyLinksLocation, false));

                var loaded = new List<ListElement>();

                // This is the same list object as Elements, not a copy. Entries matched below are
                // removed from it, so what is left afterwards are indexed entries that the scan
                // did not find.
                var currentElements = Elements;

                links.RemoveAll(f => ExcludedLinks.Contains(f));

                foreach (var link in links)
                {
                    // An existing entry is reused when its path matches ignoring case, so it keeps
                    // its own name. A new link is named after its file with ".lnk" removed.
                    ListElement le = currentElements.Find((e) => e.Path.ToLower() == link.ToLower());
                    
                    if (le == null)
                    {
                        // FindByPath compares exactly, so a link collected twice under the same
                        // spelling is added only once.
                        if (FindByPath(loaded, link) == null)
                            loaded.Add(new ListElement(PathOperator.GetName(link).Replace(".lnk",""), link, ListElementType.File));
                    }
                    else
                    {
                        currentElements.Remove(le);
                        // A reused entry is kept only while its file still exists.
                        if (File.Exists(le.Path) && FindByPath(loaded, le.Path) == null)
                            loaded.Add(le);
                    }
                }

                // Unmatched leftovers that still end in .lnk, for example links added through
                // AddLink from other folders, survive a rebuild. Leftovers of any other kind, such
                // as added directories, are dropped.
                loaded.AddRange(currentElements.Where((le)=>le.Path.ToLower().EndsWith(".lnk")));

                // Uses ListElement's own ordering, which also decides which of two duplicate
                // shortcuts survives in FindDuplicates.
                loaded.Sort();

                lock (synchObject)
                {
                    // The index is published and shown before the duplicate scan, then published
                    // and shown again after it.
                    Elements = loaded;
                }
                NotifyView();

                // remove duplicates that point to the same file
                var duplicates = FindDuplicates(loaded, job, "Removing duplicates {0}/{1}");
                loaded.RemoveAll((l) => duplicates.Contains(l));

                lock (synchObject)
                {
                    Elements = loaded;
                }
                NotifyView();

                sw.Stop();
				Proto.Core.Engine.Message = "Index rebuild " + sw.ToLongElapsedString();

                // The flag is set only when the rebuild ran to the end.
                SettingsNeedSaving = true; //rebuilding index probably changed saved index so it needs to save
            }
            catch (OperationCanceledException)
            {
                Engine.Message = String.Format("Index rebuild failed: {0}", "rebuilding aborted");
            }
            catch (ThreadAbortException)
            {
                Engine.Message = String.Format("Index rebuild failed: {0}", "rebuilding aborted");
            }
            catch (Exception ex)
            {
                Engine.Message = String.Format("Index rebuild failed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads each shortcut through the WSH scripting object. A shortcut whose target file does
        /// not exist is marked, and for every pair i &lt; j with equal TargetPath the later one, j,
        /// is marked. For [A→x, B→x, C→missing] the result is [B, C]. An element may be marked more
        /// than once. The job's name shows progress as "i/count".
        /// </summary>
        private List<ListElement> FindDuplicates(List<ListElement> list, Job job, string jobName)
        {
            var shell = new IWshRuntimeLibrary.WshShell();
            var duplicates = new List<ListElement>();

            //Shortcut duplicates:
            for (int i = 0; i < list.Count; i++)
            {
				var shortcutReference = shell.CreateShortcut(list[i].Path) as IWshRuntimeLibrary.IWshShortcut;
                if (!System.IO.File.Exists(shortcutReference.TargetPath)) //link to nowhere
                    duplicates.Add(list[i]);
                //shortcuts pointing to the same files
                for (int j = i + 1; j < list.Count; j++)
                {
                    var current = shell.CreateShortcut(list[j].Path) as IWshRuntimeLibrary.IWshShortcut;
                    if (current.TargetPath == shortcutReference.TargetPath) //duplicate
                        duplicates.Add(list[j]);
                }

                job.Name = String.Format(jobName, i, list.Count);
            }

            return duplicates;
        }

        /// <summary>
        /// Exact, case-sensitive path comparison. Returns null when nothing matches.
        /// </summary>
        private ListElement FindByPath(List<ListElement> elements, string path)
        {
            foreach (ListElement element in elements)
            {
                if (element.Path == path)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Collects every app in Viewers that lists the file's extension, ignoring case. With no
        /// app it only reports. With one app it launches the indexed element whose Name equals the
        /// app name. With more than one it opens a launcher tab so the user can choose.
        /// </summary>
        public void OpenFileWithEditor(Message m)
        {
            var file = m.Parameters[0] as string;
            var ext = PathOperator.GetExtension(file);

            var candidates = new List<string>();

            foreach (var app in Viewers)
            {
                foreach (var extension in app.Value)
                {
                    if (ext.ToLower() == extension.ToLower())
                        candidates.Add(app.Key);
                }
            }

            if (candidates.Count == 0)
            {
				Engine.Message = String.Format("No editor specified for this type of file: {0}", ext);
            }
            else if (candidates.Count == 1)
            {
                var app = Elements.Find((le) => le.Name == candidates[0]);

                if (app == null)
                {
					Engine.Message = String.Format("Couldn't find editor: {0}", candidates[0]);
            
                    return;
                }

                try
                {
                	// The file path is quoted so a path containing spaces reaches the program as a
                	// single argument.
                	Process.Start(app.Path, String.Format("\"{0}\"", file));
                }
                catch (Exception ex)
                {
					Engine.Message = String.Format("Couldn't run link {0}: {1}", candidates[0], ex.Message);
                    Engine.PlayErrorSound();
                }
            }
            else
            {
                var lv = Engine.CreateNewTab(Name) as LauncherView;
                lv.SetFilesToOpenWith(new[] { file });
            }
        }

        public override void RegisterPluginExtensions()
        {
        }
    }
}
