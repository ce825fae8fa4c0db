/*
 * Shows one file-manager tab: the contents of a directory, the drive list when the path is empty,
 * or cached network shares under \\, and turns typed characters into a name filter or into
 * navigation. Loading a directory, handling FileSystemWatcher events, slow sorts, copies, moves
 * and ejects run as Jobs, and they share the tab's elementList, which they mostly touch under a
 * lock on its SyncObject. A static job started by the static constructor keeps a shared drive list
 * fresh while some tab shows drives, and RefreshDrives wakes that job through a semaphore. Copy
 * and move take file lists from the clipboard or a drop, and DoCopying walks files and directory
 * trees, numbering duplicate names and reporting progress through FeedBack. The session methods
 * save and restore the path, filter, highlighted name, coloring and selection.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

using Proto.Core.Utilities;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Prompts;
using Proto.libs.FileSearcher;
using Copying;
using ProtoCore.Core.Utilities;
using ProtoCore.Plugins.FileManager;
using Message = Proto.Core.Message;

namespace Proto.Plugins.FileManager
{
    public class FileView : Tab
    {
        /// <summary>
        /// Bit masks tested against DragEventArgs.KeyState in CanHandleDrop. In WinForms, 4 marks
        /// Shift, 8 marks Ctrl and 32 marks Alt as held during the drag.
        /// </summary>
        private const int ALT = 32;
        private const int CTRL = 8;
        private const int SHIFT = 4;

        #region properties
        
        /// <summary>
        /// Static, so one value is shared by every tab. EnableQueue flips it, and it is only
        /// reported here.
        /// </summary>
        internal static bool queueEnabled;

        /// <summary>
        /// True while a "Loading dir" job is inside ChangeDir. A GoToDir job that starts while it
        /// is set returns at once, and DuplicateTab polls it on the new tab. It is volatile because
        /// jobs on other threads read and write it.
        /// </summary>
        internal volatile bool readingDir = false;
        /// <summary>
        /// While true, DrawView paints blockingMessage in place of the list. A slow sort sets it
        /// before starting its job, and the job's delegate clears it even when sorting throws.
        /// </summary>
        private volatile bool blockView = false;
        /// <summary>
        /// Shared by the UI thread, the watcher jobs and the loading jobs. Reads and writes are
        /// meant to be done inside lock(elementList.SyncObject).
        /// </summary>
        internal ElementList elementList;
        internal CommandLine cmdLine;
        /// <summary>
        /// Null whenever no directory is watched. RebindFileWatcher creates it and CloseFileWatcher
        /// disposes it and sets it back to null.
        /// </summary>
        protected FileSystemWatcher watcher;
        private volatile string blockingMessage = "";
        internal static ExtColorCollection ExtColors;
        private static bool useColoring;
        /// <summary>
        /// Coloring is a static setting. The setter writes the new value into the list of every tab
        /// opened by the FileManager module, taking each list's lock in turn, so toggling it in one
        /// tab changes all of them.
        /// </summary>
        internal static bool UseColoring
        {
            get { return FileView.useColoring; }
            set
            {
                FileView.useColoring = value;
                foreach (FileView view in ModuleManager.GetModule("FileManager").OpenedTabs)
                    lock (view.elementList.SyncObject)
                        view.elementList.UseColors = FileView.UseColoring;
            }
        }

        /// <summary>
        /// Builds the tab title. The drive list (empty path) shows "\" and the network root shows
        /// "\\". Any other name comes from PathOperator and is cut to 25 characters plus "..."
        /// unless this tab has focus, so a 30-character name becomes 28 characters.
        /// </summary>
        public override string Name
        {
            get
            {
                if (AbsolutePath == "") return "\\";
                if (AbsolutePath == @"\\") return @"\\";
                string name;
                // Directory paths normally end with the separator, because ChangeDir appends one.
                // The other branch handles a path that does not.
                if (AbsolutePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    name = PathOperator.GetName(AbsolutePath);
                else
                    name = PathOperator.GetParentDirName(AbsolutePath);
                if (name.Length > 25 && Engine.FocusedTab != this)
                    name = name.Remove(25) + "...";
                return name;
            }
        }
        public override bool SavesSession { get { return true; } }
        public override bool GoBackToPrevTab { get { return false; } }

        /// <summary>
        /// Set when the filter starts with regexChar. While it is set, ProcessKey appends printable
        /// keys to the filter and does not treat the separator key or an empty-filter Backspace as
        /// navigation.
        /// </summary>
        protected bool isRegex;
        protected char regexChar = '?';
        protected string filter;
        /// <summary>
        /// The setter updates the command line but does not filter the list; callers follow it with
        /// ApplyFilter. Setting it to "" also leaves regex mode.
        /// </summary>
        internal string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                if (filter == "") isRegex = false;
                // The command line always shows the path followed directly by the filter, e.g.
                // "c:\windows\" + "sys" gives "c:\windows\sys".
                cmdLine.Text = absolutePath + filter;
            }
        }
        /// <summary>
        /// "" stands for the drive list and @"\\" for the network root. Other values are
        /// directories ending with the separator. The setter also refreshes the command line text.
        /// </summary>
        public string AbsolutePath
        {
            get { return absolutePath; }
            set
            {
                absolutePath = value;
                cmdLine.Text = absolutePath + Filter;
            }
        }
        protected string absolutePath;


        protected ICopy copier;
        /// <summary>
        /// Starts with a count of 0, so the idle drive loop blocks in WaitOne until RefreshDrives
        /// calls Release or the interval runs out.
        /// </summary>
        internal static Semaphore drivesSemaphore = new Semaphore(0, int.MaxValue);
        /// <summary>
        /// Non-null while the static drive loop is running. The loop sets it back to null when it
        /// stops, so the next RefreshDrives starts a new job.
        /// </summary>
        internal static Job drivesRefreshJob;
        /// <summary>
        /// The drive list shared by all tabs. GetDrives replaces its contents and AddDrives reads
        /// it, both inside lock(drives).
        /// </summary>
        protected static List<ListElement> drives = new List<ListElement>();
        protected static Thread networkThread;
        /// <summary>
        /// Cached network hosts keyed by upper-cased host name. Each value pairs the host's element
        /// with its child elements, and ChangeDir lists those children without touching the disk.
        /// </summary>
        protected static Dictionary<string, KeyValuePair<ListElement, List<ListElement>>> networkDrives = new Dictionary<string, KeyValuePair<ListElement, List<ListElement>>>();
        /// <summary>
        /// interval with which drives are reloaded (ms)
        /// </summary>
        private static int refreshDrivesInterval;

        public static string ImageFormat { get; set; }
        public static string ImageName { get; set; }
        public static string DefaultCompression { get; set; }
        public static bool CheckOldDrives { get; set; }
        /// <summary>
        /// Clamps to a minimum of 200 ms: setting 50 stores 200 and setting 1000 stores 1000. This
        /// bounds how often the drive loop sleeps and wakes.
        /// </summary>
        public static int RefreshDrivesInterval
        {
            get
            {
                return refreshDrivesInterval;
            }
            set
            {
                // The floor keeps the drive loop from spinning when a small or negative interval
                // is configured.
                if(value < 200)
                {
                    refreshDrivesInterval = 200;
                    return;
                }
                refreshDrivesInterval = value;
            }
        }
        /// <summary>
        /// How many times a file should be overwritten when doing so called SecureDelete
        /// </summary>
        public static int SecureDeleteIterations { get; set; }
        public static string CopyHandler { get; set; }

        /// <summary>
        /// Name to highlight once the watcher reports that item as created. HighlightFile sets it
        /// when the item is not in the list yet, and DirectoryContentCreated uses it once and then
        /// clears it.
        /// </summary>
        private string highlightNext = null;

        #endregion

        /// <summary>
        /// The tab starts empty, which means the drive list, until GoToDir or LoadSession loads a
        /// path.
        /// </summary>
        public FileView()
        {
            this.readingDir = false;
            this.copier = new ProtoCopy();

            this.filter = "";
            this.absolutePath = "";
            this.isRegex = false;
            this.elementList = new ElementList();
            this.elementList.ExtensionColors = ExtColors;
            this.cmdLine = new PathOrientedCommandLine();
            // The command line accepts printable characters and Backspace only. Other control keys
            // are left to the tab's own handling.
            this.cmdLine.KeyFilter = key => !Char.IsControl(key.Character) || key.Key == Keys.Back;
            this.elementList.UseColors = UseColoring;
        }

        //executed only at startup
        static FileView()
        {
            // Runs once, before the first tab is built. It starts the drive loop so drive data is
            // collected before any tab shows the drive list.
            ExtColors = new ExtColorCollection();
            RefreshDrives();
        }

        /// <summary>
        /// Starts the static drive loop, or nudges it if it is already running. A second call while
        /// the job is alive releases the semaphore so the loop runs its next pass now instead of
        /// waiting out the interval.
        /// </summary>
        private static void RefreshDrives()
        {
            if (drivesRefreshJob != null && !drivesRefreshJob.Finished)
            {
                drivesSemaphore.Release();
                return;
            }
            drivesRefreshJob = new Job("FileManager", "Refresh drives", "...", false, j =>
            {
                do
                {
                    // The module may not exist yet during startup, so an empty tab list is used
                    // and the loop just waits.
                    Module module = ModuleManager.GetModule("FileManager");
                    List<Tab> list = module == null ? new List<Tab>() : module.OpenedTabs;
                    // Drive data is only gathered while at least one FileView is on the drive list
                    // (empty path).
                    bool drivesShown = list.OfType<FileView>().Any(v => v.AbsolutePath == "");
                    int driveCount = 0;
                    if (drivesShown)
                        lock (drives)
                            driveCount = drives.Count;
                    if (drivesShown && GuiManager.IsProtoVisible)
                    {
                        // When the cache is empty (driveCount 0), the first GetDrives(false) pass
                        // skips the slow probes and lists only drive names, types and readiness,
                        // so the open views fill quickly. GetDrives(true) then gathers labels and
                        // sizes, and the next loop pass pushes them into the views. Once drives
                        // are cached, every pass gathers full details.
                        GetDrives(driveCount != 0);
                        foreach (FileView view in list.OfType<FileView>().Where(f => f.AbsolutePath == ""))
                            view.AddDrives();
                        if (driveCount == 0)
                            GetDrives(true);
                        // While drives are visible the loop sleeps for the full interval and
                        // cannot be woken early.
                        Thread.Sleep(RefreshDrivesInterval);
                    }
                    else
                    {
                        // With no drive list visible, the loop waits up to the interval, and a
                        // Release from RefreshDrives ends the wait at once.
                        drivesSemaphore.WaitOne(RefreshDrivesInterval);
                    }
                }
                while (!j.ShouldStop);
                drivesRefreshJob = null;
            });
            JobManager.StartNewJob(drivesRefreshJob);
        }

        /// <summary>
        /// Runs when the tab closes. It stops the directory watcher, records the path in the
        /// module's ClosedTabs list and aborts the static networkThread. That thread is shared, so
        /// closing any tab aborts it, and errors from the abort are ignored.
        /// </summary>
        public override void BeforeClose()
        {
            base.BeforeClose();

            this.CloseFileWatcher();
            ((Module as FileModule).ClosedTabs).Add(this.AbsolutePath);
            try { if (networkThread != null) networkThread.Abort(); }
            catch { }
        }

        /// <summary>
        /// Builds one element per drive and replaces the shared list only when the set of element
        /// names changed. The free and total sizes are part of each name, so a change in free space
        /// counts as a change. A name is made of the drive path, a tab, "free / total",
        /// "(format/type) " and the label in quotes.
        /// </summary>
        private static bool GetDrives(bool getDetailedDriveInfo)
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            List<ListElement> foundDrives = new List<ListElement>();
            foreach (DriveInfo d in allDrives)
            {
                try
                {
                    // Lower-cases the drive letter, e.g. "C:\" becomes "c:\", to match ChangeDir,
                    // which lower-cases the first character of every path.
                    string name = PathOperator.ToProtoDirPath(char.ToLower(d.Name[0]) + d.Name.Substring(1));
                    string label = "";
                    double freeSize = 0, size = 0;
                    string type = "";
                    // Drives a: and b: are not probed for details unless CheckOldDrives is set.
                    // Network drives and drives that are not ready also get only the short form.
                    bool checkForDisk = (!name.ToLower().StartsWith("a:") && !name.ToLower().StartsWith("b:")) || CheckOldDrives;
                    if (getDetailedDriveInfo && checkForDisk && (d.DriveType != DriveType.Network) && d.IsReady)
                    {
                        label = d.VolumeLabel;
                        freeSize = d.TotalFreeSpace;
                        size = d.TotalSize;
                        type = String.Format("({0}/{1}) ", d.DriveFormat, d.DriveType);
                    }
                    else
                    {
                        // The short form puts the drive type and "Ready" or "Not ready" in the
                        // parentheses and leaves both sizes at 0.
                        type = String.Format("({0}/{1}) ", d.DriveType, d.IsReady ? "Ready" : "Not ready");
                    }
                    if (label.Length > 0) label = String.Format(" '{0}' ", label);
                    string freeSizeString = Utils.SizeToString((decimal)freeSize);
                    string newDriveName = String.Format("\t{0} / {1} {2}", freeSizeString, Utils.SizeToString((decimal)size), type);
                    foundDrives.Add(new ListElement(name + newDriveName + label, ListElementType.Drive));
                }
                catch { continue; }
            }

            bool change;
            lock (drives)
            {
                // The names are compared in both directions, so order does not matter. Any drive
                // added, removed or renamed causes the list to be rebuilt and sorted.
                if (foundDrives.TrueForAll(l => drives.Any(d => d.Name == l.Name)) &&
                    drives.TrueForAll(l => foundDrives.Any(d => d.Name == l.Name)))
                    change = false;
                else
                {
                    drives.Clear();
                    drives.AddRange(foundDrives);
                    drives.Sort();
                    change = true;
                }
            }
            return change;
        }

        public virtual void GoToDir(string dir)
        {
            // With no follow-up action, the folder is listed with no filter and with the default
            // highlight.
            GoToDir(dir, (Action)null);
        }

        /// <summary>
        /// Used by RefreshDirContent. After the listing, the given filter is applied to the list
        /// and the element at the old index is highlighted again.
        /// </summary>
        internal virtual void GoToDir(string dir, string filter, int selection)
        {
            Action after = () =>
            {
                lock (elementList.SyncObject)
                {
                    elementList.ApplyFilter(filter);
                    elementList.HighlightElement(selection);
                }
            };
            GoToDir(dir, after);
        }

        /// <summary>
        /// Like the index overload, but it also stores the filter in Filter so the command line
        /// shows it, and it highlights by name. GoToDirFromClipboard passes a file name as both the
        /// filter and the highlight.
        /// </summary>
        internal virtual void GoToDir(string dir, string filter, string selection)
        {
            Action after = () =>
            {
                lock (elementList.SyncObject)
                {
                    elementList.ApplyFilter(filter);
                    this.Filter = filter;
                    elementList.HighlightElement(selection);
                }
            };
            GoToDir(dir, after);
        }

        /// <summary>
        /// Loads the folder on a job thread. If another load is running on this tab (readingDir),
        /// the request is dropped, not queued, and after never runs. Otherwise after runs on the
        /// job thread once ChangeDir returns, even if the change failed.
        /// </summary>
        public virtual void GoToDir(string dir, Action after)
        {
            Job job = new Job(Module.Name, "Loading dir", "", false, j =>
            {
                if (readingDir)
                    return;
                readingDir = true;
                ChangeDir(dir);
                readingDir = false;
                if (after != null)
                    after();
            });
            JobManager.StartNewJob(job);
        }

        /// <summary>
        /// Replaces the tab's content with the target: the drive list for "", a cached host for a
        /// known \\host path, or a disk listing. Bad paths, or paths ending in "." or "..", leave
        /// the view unchanged or start a new load.
        /// </summary>
        private void ChangeDir(string dir)
        {
            if (dir == null)
                dir = "";

            string curDir = AbsolutePath;

            // Must be computed before AbsolutePath changes. Example: from "c:\a\b\" going to
            // "c:\a\" counts as going back, and "b" is highlighted later. ToLower makes "C:" and
            // "c:" match.
            bool goingBack = PathOperator.GetParentDirPath(curDir).ToLower() == dir.ToLower(); //ToLower() because of drive indicator

            // The old watcher is closed before anything else, so its events cannot change the list
            // while it is replaced.
            CloseFileWatcher();
            if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()) && dir != "")
                dir += Path.DirectorySeparatorChar;

            // Drive list. When leaving a folder, its first two characters name the drive to
            // highlight, e.g. from "d:\music\" the entry for "d:" is highlighted.
            if (dir == "")
            {
                //Show drives
                RefreshDrives();
                string dirName = "";
                if (curDir != "") dirName = curDir.Substring(0, 2);
                AbsolutePath = "";
                Filter = "";
                lock (elementList.SyncObject)
                {
                    elementList.Clear();
                    AddDrives();
                    elementList.HighlightElement(dirName);
                }
                return;
            }

            // The network root itself does nothing. A host already in networkDrives is listed from
            // the cache. For any other UNC path, a running networkThread is aborted and the path
            // is then checked on disk like a normal folder.
            if (dir.StartsWith(@"\\"))
            {
                if (dir == @"\\") return;
                else if (dir.StartsWith(@"\\") && networkDrives.ContainsKey(PathOperator.GetName(dir.ToUpper())))
                {
                    // The stored path has the form \\host\, using the host name as typed; the
                    // cache lookup uses the upper-cased name.
                    AbsolutePath = String.Format(@"\\{0}\", PathOperator.GetName(dir));
                    lock (elementList.SyncObject)
                    {
                        elementList.Clear();
                        KeyValuePair<ListElement, List<ListElement>> networkDrive = networkDrives[PathOperator.GetName(dir.ToUpper())];
                        foreach (ListElement e in networkDrive.Value)
                            elementList.AddElement(e);
                    }
                    return;
                }
                else
                {
                    if (networkThread != null && networkThread.IsAlive)
                        networkThread.Abort();
                }
            }

            // A missing folder leaves AbsolutePath and the list as they were and only shows a
            // message.
            if (!Directory.Exists(dir))
            {
                Engine.Message = "Couldn't change dir";
                return;
            }

            // A path ending in "..\", e.g. "c:\a\..\", is resolved to its parent by PathOperator
            // and loaded through a new GoToDir job, not in this call.
            if (dir.EndsWith(".." + Path.DirectorySeparatorChar))
            {
                dir = PathOperator.GetParentDirPath(dir);
                GoToDir(dir);
                return;
            }

            // A path ending in ".\" is rejected with a message and nothing changes.
            if (dir.EndsWith("." + Path.DirectorySeparatorChar))
            {
                Engine.Message = "Very funny... really...";
                return;
            }

            string dirNameToHighlight = "";
            if (goingBack)
                dirNameToHighlight = PathOperator.GetName(AbsolutePath);
            // Lower-cases the drive letter so the paths stored in the list and in AbsolutePath
            // match the drive list entries built by GetDrives.
            dir = char.ToLower(dir[0]) + dir.Substring(1);

            AbsolutePath = dir;


            // Push order does not matter, because the list is sorted after the elements are added.
            Stack<ListElement> filesAndDirs = new Stack<ListElement>();

            // Refreshing is set while the disk is read and cleared under the same lock once the
            // new contents are in place.
            lock (elementList.SyncObject) elementList.Refreshing = true;
            try
            {
                FileSearcher fs = FileSearcher.Create();
                // Only the top level is listed. Files keep their raw paths, and directories go
                // through ToProtoDirPath, the same form the watcher handlers use when they look
                // elements up by path.
                foreach (string file in fs.GetFiles(dir, "*", SearchOption.TopDirectoryOnly))
                    filesAndDirs.Push(new ListElement(file, ListElementType.File));

                foreach (string file in fs.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly))
                    filesAndDirs.Push(new ListElement(PathOperator.ToProtoDirPath(file), ListElementType.Directory));

                lock (elementList.SyncObject)
                {
                    elementList.Clear();
                    elementList.AddRange(filesAndDirs);
                    elementList.Sort();
                    // Clears any filter left over from the previous folder. The GoToDir callers
                    // that pass a filter apply it again after this.
                    elementList.ApplyFilter("");
                    elementList.HighlightElement(dirNameToHighlight);
                    elementList.Refreshing = false;
                }
                GuiManager.RefreshMainWindow();
                // Set again together with an empty Filter so the command line ends up showing
                // exactly the new path.
                AbsolutePath = dir;
                Filter = "";

                // The watcher is bound only after the list is filled, so events from the new
                // folder update a complete list.
                RebindFileWatcher(dir);
            }
            catch (Exception e)
            {
                // Any failure while listing leaves the path already switched and shows the
                // message. The finally block still clears readingDir.
                Engine.Message = String.Format("Couldn't change dir: {0}", e.Message);
                return;
            }
            finally
            {
                this.readingDir = false;
            }
        }

        /// <summary>
        /// Reports whether the drive under the path's first letter is a network drive or is not
        /// ready. An empty path returns false.
        /// </summary>
        [Obsolete]
        private bool NeedsAsync(string dir)
        {
            if (dir == "") return false;
            DriveInfo info = new DriveInfo(dir[0].ToString());
            if (info.DriveType == DriveType.Network || !info.IsReady) return true;
            return false;
        }

        /// <summary>
        /// Watches only local folders that exist. "", "\\" and any path starting with "\" get no
        /// watcher, so network views are not updated live. Only file and folder name changes in the
        /// top level are watched; size and time changes are not.
        /// </summary>
        internal void RebindFileWatcher(string dir)
        {
            CloseFileWatcher();

            if(dir != "" && dir != @"\\" && !dir.StartsWith(@"\") && Directory.Exists(dir))
            {
                try
                {
                    watcher = new FileSystemWatcher(PathOperator.ToSystemDirPath(dir));
                    watcher.Created += new FileSystemEventHandler(DirectoryContentCreated);
                    watcher.Deleted += new FileSystemEventHandler(DirectoryContentDeleted);
                    watcher.Renamed += new RenamedEventHandler(DirectoryContentRenamed);
                    // 65536 bytes is the largest internal buffer FileSystemWatcher accepts. A
                    // larger buffer makes it less likely that events are lost during bursts of
                    // changes.
                    watcher.InternalBufferSize = 65536; //max allowed
                    watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName;
                    watcher.IncludeSubdirectories = false;
                    watcher.EnableRaisingEvents = true;
                }
                catch (Exception e)
                {
                    // If the watcher cannot start, the error is logged and the view keeps working
                    // without live updates.
                    Engine.Log(e, true);
                    CloseFileWatcher();
                }
            }
        }

        /// <summary>
        /// Turns events off before Dispose so no handler fires while the watcher is torn down. The
        /// finally block sets the field to null even if disposing throws.
        /// </summary>
        internal void CloseFileWatcher()
        {
            if (this.watcher != null)
            {
                try
                {
                    this.watcher.EnableRaisingEvents = false;
                    this.watcher.Dispose();
                }
                catch (Exception e)
                {
                    Engine.Log(e, true);
                }
                finally
                {
                    this.watcher = null;
                }
            }
        }

        /// <summary>
        /// The watcher raises events on its own thread, so the work is moved to a job that takes
        /// the list lock. DriveElement decides whether the new path is a file or a directory; if it
        /// is neither, for example because it was removed again, nothing is added.
        /// </summary>
        private void DirectoryContentCreated(object sender, FileSystemEventArgs e)
        {
            ListElement newElm = null;
            string name = e.Name;
            string fullPath = e.FullPath;
            bool dir = false;
            Job job = new Job(Module.Name, "Directory content created", "", false, j =>
            {
                lock (elementList.SyncObject)
                {
                    DriveElement elm = new DriveElement(fullPath);
                    if (elm.Type == ElementType.File)
                    {
                        newElm = new ListElement(name, fullPath, ListElementType.File);
                    }
                    else if (elm.Type == ElementType.Directory)
                    {
                        dir = true;
                        newElm = new ListElement(name, PathOperator.ToProtoDirPath(fullPath), ListElementType.Directory);
                    }

                    if (newElm != null)
                    {
                        // The path check keeps the item from being added twice when something
                        // else, such as Rename, already put it in the list.
                        if (elementList.FindByPath(dir ? PathOperator.ToProtoDirPath(fullPath) : fullPath) == null)
                            elementList.AddElementSorted(newElm);
                        // Highlights the name that HighlightFile was waiting for and clears
                        // highlightNext, so it is used once.
                        if (highlightNext != null)
                        {
                            elementList.HighlightElementExactly(highlightNext, false);
                            highlightNext = null;
                        }
                    }
                }
            }
            );
            JobManager.StartNewJob(job);
        }

        /// <summary>
        /// The element is found by name, not path. The list shows only one folder, so the name is
        /// enough to identify it.
        /// </summary>
        private void DirectoryContentDeleted(object sender, FileSystemEventArgs e)
        {
            Job job = new Job(Module.Name, "Directory content deleted", "", false, j =>
            {
                lock (elementList.SyncObject)
                {
                    elementList.Remove(elementList.FindByName(e.Name));
                }
            });
            JobManager.StartNewJob(job);
        }

        /// <summary>
        /// Events whose old and new full paths are equal are ignored. Only an element that is
        /// already in the list is renamed; a rename event never adds a new entry.
        /// </summary>
        private void DirectoryContentRenamed(object sender, RenamedEventArgs e)
        {
            if (e.OldFullPath == e.FullPath) return;
            Job job = new Job(Module.Name, "Directory content renamed", "", false, j =>
            {
                lock (elementList.SyncObject)
                {
                    // The item now exists under its new name, so Directory.Exists on the new path
                    // decides whether the old path is looked up in directory form.
                    bool dir = Directory.Exists(e.FullPath);
                    ListElement elm = elementList.FindByPath(dir ? PathOperator.ToProtoDirPath(e.OldFullPath) : e.OldFullPath);
                    if (elm != null)
                    {
                        elm.Name = e.Name;
                        elm.Path = dir ? PathOperator.ToProtoDirPath(e.FullPath) : e.FullPath;
                        // Removing the element and adding it back with AddElementSorted puts it in
                        // its sorted place under the new name.
                        elementList.Remove(elm);
                        elementList.AddElementSorted(elm);
                    }
                }
            });
            JobManager.StartNewJob(job);
        }

        /// <summary>
        /// Merges the shared drive cache into this tab's list, but only while the tab shows the
        /// drive list. Elements with a matching path are kept as the same objects and only take the
        /// new name (sizes and label). New drives are added and vanished ones removed.
        /// </summary>
        public void AddDrives()
        {
            if (AbsolutePath == "")
            {
                // Works on a copy of the elements, so the list itself is only changed under its
                // own lock below.
                List<ListElement> items = new List<ListElement>(elementList.Elements);
                lock (drives)
                {
                    foreach (ListElement elm in drives)
                    {
                        ListElement existing = items.Find(em => em.Path == elm.Path);
                        if (existing != null)
                        {
                            //update names
                            existing.Name = elm.Name;
                            continue;
                        }
                        items.Add(elm);
                    }
                    items.RemoveAll(em => !drives.Exists(le => le.Path == em.Path));
                }
                lock (elementList.SyncObject)
                {
                    // The highlight is restored by index when the index still fits. Example: with
                    // index 3 and only 3 drives left, nothing is highlighted again.
                    int hiIndex = elementList.HighlightedElmIndex;
                    elementList.Clear();
                    elementList.AddRange(items);
                    elementList.Sort();
                    if (hiIndex < elementList.Count)
                        elementList.HighlightElement(hiIndex);
                    elementList.RecalculateColumns();
                }
                // Refreshing stays set while no drives have been found yet.
                elementList.Refreshing = elementList.Count == 0;
            }
        }
        #region override control methods

        /// <summary>
        /// The base Tab gets the key first. In regex mode the list gets the next chance, and then
        /// Backspace and printable keys edit the filter. In normal mode, Backspace on an empty
        /// filter goes to the parent folder, '?' on an empty filter starts regex mode, and the
        /// separator key enters the folder named by the path plus the filter; other keys go to the
        /// list first and otherwise extend the filter.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key)) return true;

            if (this.isRegex)
            {
                bool processed;
                lock (elementList.SyncObject)
                {
                    processed = elementList.ProcessKey(key);
                }
                if (!processed)
                {
                    if (key.Key == Keys.Back)
                    {
                        // In regex mode the filter starts with '?', so deleting its only character
                        // also leaves regex mode.
                        if (Filter.Length == 1)
                            this.isRegex = false;
                        Filter = Filter.Remove(Filter.Length - 1);
                        return ApplyFilter();
                    }
                    else if (!Char.IsControl(key.Character))
                    {
                        Filter += key.Character;
                        return ApplyFilter();
                    }

                    return false;
                }
                else return processed;
            }
            else
            {
                if (key.Key == Keys.Back)
                {
                    if (Filter == "")
                    {
                        // On the drive list there is no parent, but the key is still reported as
                        // handled.
                        if (AbsolutePath != "")
                        {
                            GoToDir(PathOperator.GetParentDirPath(AbsolutePath));
                        }
                        return true;
                    }
                    this.Filter = this.Filter.Remove(Filter.Length - 1);
                    return ApplyFilter();
                }
                else if (key.Character == this.regexChar && this.Filter == "")
                {
                    this.isRegex = true;
                    this.Filter += key.Character;
                    return ApplyFilter();
                }
                else if(key.Character == Path.DirectorySeparatorChar)
                {
                    // Example: path "c:\", filter "win", key '\': if "c:\win" is a folder,
                    // "c:\win\" is loaded. Otherwise the key is swallowed so the separator never
                    // enters the filter.
                    if (!(this.AbsolutePath + this.Filter).EndsWith(Path.DirectorySeparatorChar.ToString()) && Directory.Exists(this.AbsolutePath + this.Filter))
                    {
                        GoToDir(this.AbsolutePath + this.Filter + Path.DirectorySeparatorChar);
                        return true;
                    }
                    else
                        return true;
                }
                else
                {
                    bool processed;
                    lock (elementList.SyncObject)
                    {
                        processed = elementList.ProcessKey(key);
                    }
                    if (!processed && !Char.IsControl(key.Character))
                    {
                        Filter += key.Character;
                        ApplyFilter();

                        // On the drive list, typing one letter jumps to that drive, e.g. "d"
                        // highlights "d:".
                        if (Filter.Length == 1 && AbsolutePath == "")
                        {
                            lock (elementList.SyncObject)
                            {
                                elementList.HighlightElement(Filter + ":");
                            }
                        }

                        return true;
                    }
                    else
                        return processed;
                }
            }
        }

        public override void MouseWheelMove(int delta)
        {
            lock (elementList.SyncObject)
            {
                elementList.MouseWheelMove(delta);
            }
        }

        public override void MouseDown(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            lock (elementList.SyncObject)
            {
                elementList.MouseDown(mouseButtons, x, y, clicks);
            }
        }

        /// <summary>
        /// A left double-click runs the same action as ExecuteElm on the current selection.
        /// </summary>
        public override void MouseDobuleClick(MouseButtons mouseButtons, int x, int y, int clicks)
        {
            if (mouseButtons == MouseButtons.Left)
                this.ExecuteElm();
        }

        #endregion

        #region drag and drop

        public override object GetDataForDragAndDrop()
        {
            // Nothing can be dragged from the drive list or from network views. Selected elements
            // are converted to system paths for the FileDrop format.
            if (AbsolutePath == "" || AbsolutePath.StartsWith(@"\\")) return null;
            string[] files = this.SyncGetSelectedElements().Select(l => PathOperator.ToSystemDirPath(l.Path)).ToArray();
            if (files.Length == 0)
            {
                return null;
            }
            DataObject dataObj = new DataObject(DataFormats.FileDrop, files);
            return dataObj;
        }

        /// <summary>
        /// Drops are refused on the drive list, on network views and for data that is not a file
        /// list. The checks further down assign Effect again whenever Move or Copy is allowed, so
        /// the final effect comes from them.
        /// </summary>
        public override void CanHandleDrop(DragEventArgs e)
        {
            if (AbsolutePath == "" || AbsolutePath.StartsWith(@"\\") || !e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            else if ((e.KeyState & SHIFT) == SHIFT && (e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
            {
                e.Effect = DragDropEffects.Move;
            }
            else if ((e.KeyState & CTRL) == CTRL && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                e.Effect = DragDropEffects.Copy;
            }

            // When both effects are allowed, the choice depends on the drive letters: "d:\x.txt"
            // dropped on "c:\a\" becomes Copy, and "c:\b\x.txt" becomes Move. One file from
            // another drive is enough to make the whole drop a Copy.
            if ((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Move;
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                {
                    if (files.Any(f => char.ToLower(f[0]) != char.ToLower(AbsolutePath[0])))
                        e.Effect = DragDropEffects.Copy;
                    else
                        e.Effect = DragDropEffects.Move;
                }
            }
            else if ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length > 0 && (e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy)
                    e.Effect = DragDropEffects.Copy;
            }
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Acts only when the chosen effect is among the allowed ones. A copy runs with the
        /// free-space check, and a move goes through ThreadMove.
        /// </summary>
        public override void HandleDrop(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if ((e.AllowedEffect & e.Effect) != 0)
                {
                    if (e.Effect == DragDropEffects.Copy)
                    {
                        ThreadCopy(files, true);
                    }
                    else if (e.Effect == DragDropEffects.Move)
                    {
                        ThreadMove(files);
                    }
                }
            }
        }

        #endregion

        #region public commands
        
        public virtual void OpenProtoContextMenu()
        {
            ProtoContextMenu pcm = new ProtoContextMenu(this, this.SyncGetSelectedElements());
            pcm.TextInBackground = "sorting";
        }
        /// <summary>
        /// Flips the order under the lock, then sorts again. Sorting by name or extension runs at
        /// once on the calling thread; other sort types run as a job while the view shows "Please
        /// wait while sorting".
        /// </summary>
        public virtual void ChangeSortingDirection()
        {
            lock (elementList.SyncObject)
            {
                if (elementList.SortOrder == ProtoSortOrder.Ascending)
                {
                    elementList.SortOrder = ProtoSortOrder.Descending;
                }
                else
                {
                    elementList.SortOrder = ProtoSortOrder.Ascending;
                }
            }

            // The delegate ignores its job argument, so calling it directly with null is the same
            // as running it as a job. It clears blockView even when sorting throws.
            JobDelegate a = (job) =>
            {
                try
                {
                    lock (elementList.SyncObject)
                        elementList.Sort();
                    Engine.Message = "Sorting order changed to: " + elementList.SortOrder;
                }
                catch { }
                this.blockView = false;
            };

            if (elementList.SortType != ProtoSortType.FileName && elementList.SortType != ProtoSortType.Extension)
            {
                blockingMessage = "Please wait while sorting";
                blockView = true;
                JobManager.StartNewJob(new Job(Module.Name, "sorting", "", a));
            }
            else
                a.Invoke(null);
        }
        public virtual void ShowThumbnails()
        {
            Engine.SendMessageToModule("Thumbnails", "OpenHere", AbsolutePath);
        }

        /// <summary>
        /// The prompt's callback stores the chosen sort type and order under the lock, then sorts
        /// the same way ChangeSortingDirection does: name and extension at once, other types in a
        /// blocking job.
        /// </summary>
        public virtual void ChangeSortingType()
        {
            new SelectSortingPrompt(this, elementList.SortType, elementList.SortOrder, (pro) =>
            {
                SelectSortingPrompt p = pro as SelectSortingPrompt;
                lock (elementList.SyncObject)
                {
                    elementList.SortType = p.SortType;
                    elementList.SortOrder = p.SortOrder;
                }
                JobDelegate a = (job) =>
                    {
                        try
                        {
                            lock (elementList.SyncObject)
                                elementList.Sort();
                            Engine.Message = String.Format("Sort {1} by {0}", elementList.SortType, elementList.SortOrder);
                        }
                        catch { }
                        this.blockView = false;
                    };

                if(elementList.SortType != ProtoSortType.FileName && elementList.SortType != ProtoSortType.Extension)
                {
                    blockingMessage = "Please wait while sorting";
                    blockView = true;
                    JobManager.StartNewJob(new Job(Module.Name, "sorting", "", a));
                }
                else
                    a.Invoke(null);
            });
        }

        /// <summary>
        /// With nothing selected, the shell menu opens for the current folder itself. Any result
        /// other than success or an unsupported action toggles the main window's visibility.
        /// </summary>
        public virtual void OpenExplorerContextMenu()
        {
            List<string> selection = this.SyncGetSelectedElements().Select(le => le.Path).ToList();
            if (selection.Count == 0) selection.Add(this.AbsolutePath);
            ShellContextMenu.ShellContextMenu contextMenu = new ShellContextMenu.ShellContextMenu();
            ShellContextMenu.ShellContextMenu.ContextMenuResult res = 
                contextMenu.PopupMenu(selection, GuiManager.MainWindow.Handle, GuiManager.MainWindow.Location.X, GuiManager.MainWindow.Location.Y);
            if (res != ShellContextMenu.ShellContextMenu.ContextMenuResult.SUCCESS && 
                res != ShellContextMenu.ShellContextMenu.ContextMenuResult.ERROR_UNSUPPORTED_CONTEXT_MENU_ACTION)
                GuiManager.ToggleProtoVisibility();
        }

        /// <summary>
        /// If a directory is highlighted, the prompt starts with a path inside it; otherwise it
        /// starts with the current folder.
        /// </summary>
        public virtual void CreateSymolicLink()
        {
            ListElement lmSelected = this.SyncGetHighlightedElement();
            string lmDir = "";
            if (lmSelected != null && lmSelected.Type == ListElementType.Directory)
                lmDir = lmSelected.Name + Path.DirectorySeparatorChar;
            new SymLinkPrompt(this, this.AbsolutePath + lmDir);
        }

        /// <summary>
        /// Works only for a highlighted file. The link is named after the file without its
        /// extension, e.g. "tool.exe" becomes "tool.lnk" in the launcher's links folder.
        /// AppLauncher is told about it only when creation succeeds.
        /// </summary>
        public virtual void CreateLinkInLauncher()
        {
            ListElement elm = SyncGetHighlightedElement();
            if (elm == null || elm.Type != ListElementType.File)
                return;

            string path = elm.Path;
            string linkLocation = Proto.Plugins.Launcher.LauncherModule.NewLinksLocation + Path.GetFileNameWithoutExtension(path) + ".lnk";
            try
            {
                Utils.CreateLink(path, linkLocation);
            }
            catch (Exception e)
            {
                Engine.Message = String.Format("Couldn't create a link: {0}", e.Message);
                return;
            }
            Engine.SendMessageToModule("AppLauncher", "AddLink", linkLocation);

        }

        /// <summary>
        /// Drives cannot get a shortcut here. The suggested name drops a file's extension and adds
        /// ".lnk", so "notes.txt" gives "notes.lnk" and the folder "photos" gives "photos.lnk".
        /// </summary>
        public virtual void CreateLinkHere()
        {
            ListElement elm = SyncGetHighlightedElement();
            if (elm == null || elm.Type == ListElementType.Drive)
                return;
            string path = elm.Path;
            string name = elm.Name;

            if (elm.Type == ListElementType.File)
                name = PathOperator.GetNameWithoutExtension(name);
            name += ".lnk";

            var prompt = new ProvideFileNamePrompt(this, "Provide link name", name, p =>
            {
                string newName = (p as Prompt).Value.Trim();
                try
                {
                    // Adds ".lnk" when the name typed in the prompt has another or no extension,
                    // e.g. "a" becomes "a.lnk".
                    if (PathOperator.GetExtension(newName).ToLower() != "lnk")
                        newName += ".lnk";
                    Utils.CreateLink(path, AbsolutePath + newName);
                    Engine.Message = "Shortcut created successfully";
                    // The new link usually reaches the list through the watcher, so HighlightFile
                    // may only queue the name for highlighting later.
                    HighlightFile(newName);
                }
                catch (Exception e)
                {
                    Engine.Message = String.Format("Can't create shortcut: {0}", e.Message);
                }
            }, AbsolutePath + name);
            prompt.TextInBackground = "new link";
        }

        private void HighlightFile(string name)
        {
            HighlightFile(name, this.AbsolutePath);
        }

        /// <summary>
        /// Acts only when inDir is the folder on screen. If the name is not listed yet, it is kept
        /// in highlightNext for DirectoryContentCreated; if it is found now, any pending name is
        /// dropped.
        /// </summary>
        private void HighlightFile(string name, string inDir)
        {
            if (inDir == this.AbsolutePath)
            {
                lock (elementList.SyncObject)
                {
                    if (!elementList.HighlightElementExactly(name, false))
                        highlightNext = name;
                    else
                        highlightNext = null;
                }
            }
        }

        /// <summary>
        /// Sends each selected file to the editor and hides the main window. One non-file in the
        /// selection cancels the whole request.
        /// </summary>
        public virtual void OpenFileWithViewer()
        {
            List<ListElement> chosenEls = SyncGetSelectedElements();
            if (chosenEls.Count == 0) return;
            if (chosenEls.Any(l => l.Type != ListElementType.File))
            {
                Engine.Message = "You can open only files";
                return;
            }
            foreach (ListElement elm in chosenEls)
                Engine.SendMessageToModule("AppLauncher", "OpenFileWithEditor", elm.Path);
            GuiManager.ToggleProtoVisibility();
        }

        public virtual void ViewFile()
        {
            // Directories and drives in the selection are skipped without notice. The message is
            // sent even when no paths remain.
            string[] paths = SyncGetSelectedElements().Where(l => l.Type == ListElementType.File).Select(le => le.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "ViewFile", paths);
        }

        public void CalculateChart()
        {
            Engine.SendMessageToModule("DiskSpaceChart", "CalculateChart", AbsolutePath);
        }

        public virtual void Find()
        {
            LaunchFind("FindInDir");
        }

        /// <summary>
        /// Searches the selected elements, or the current folder when none are selected.
        /// </summary>
        private void LaunchFind(string type)
        {
            string[] paths = SyncGetSelectedElementsWithoutHighlighted().Select(l => l.Path).ToArray();
            if (paths.Length > 0)
                Engine.SendMessageToModule("FileSearch", type, paths);
            else
                Engine.SendMessageToModule("FileSearch", type, new string[] { AbsolutePath });
        }

        public void FindWithRegex()
        {
            LaunchFind("FindInDirWithRegex");
        }

        public void FindInFiles()
        {
            LaunchFind("FindInFiles");
        }
        
        /// <summary>
        /// Works only inside a folder with a selection. The archive name follows the selection: one
        /// file "report.doc" gives "report." plus DefaultCompression, e.g. "report.7z"; one folder
        /// "photos" gives "photos.7z"; several items take the current folder's name.
        /// </summary>
        public virtual void Compress()
        {
            if (AbsolutePath == "") return;
            List<ListElement> elms = SyncGetSelectedElements();
            if (elms.Count == 0) return;
            string name;
            if (elms.Count == 1)
            {
                if (elms[0].Type == ListElementType.File)
                    name = Path.GetFileNameWithoutExtension(elms[0].Name);
                else
                    name = elms[0].Name;
            }
            else
                name = PathOperator.GetName(AbsolutePath);
            name = name + "." + DefaultCompression;
            // The callback captures the Message object, not its current parameters, so
            // CompressionDone sees whatever Parameters holds when the job finishes.
            var pass = new Message("CompressPrompt", null, null);
            JobDelegate everythingDoneEvt = (j) => CompressionDone(j, pass);
            string[] paths = elms.Select(l => l.Path).ToArray();
            pass.Parameters = new object[] { this.AbsolutePath, name, paths, everythingDoneEvt };
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
            Engine.SendMessageToModule("7zip", pass);
        }

        /// <summary>
        /// On success, reports the archive's size from the file on disk. In either case it
        /// highlights the archive if this tab still shows the folder that holds it.
        /// </summary>
        private void CompressionDone(Job j, Message m)
        {
            object[] pass = m.Parameters;
            string name = (string)pass[0];
            string[] paths = (string[])pass[1];
            string compressedFile = PathOperator.GetName(name);
            string compressedFilesDir = PathOperator.GetParentDirPath(name);
            if (!j.ErrorOccured)
            {
                long compressedSize = new FileInfo(name).Length;
                Engine.Message = String.Format("Done compressing '{0}', size: {1}", compressedFile, Utils.SizeToString(compressedSize));
            }
            else
            {
                Engine.Message = String.Format("Compression to '{0}' failed - 7z error", compressedFile);
            }
            lock (elementList.SyncObject)
            {
                if (this.AbsolutePath == compressedFilesDir)
                    this.elementList.HighlightElement(compressedFile);
            }
        }

        public virtual void ToggleColoring()
        {
            FileView.UseColoring = !FileView.UseColoring;
            if (FileView.UseColoring)
                Engine.Message = "File type coloring turned on";
            else
                Engine.Message = "File type coloring turned off";
        }

        public virtual void EnableQueue()
        {
            queueEnabled = !queueEnabled;
            Engine.Message = "Queue enabled: " + queueEnabled;
        }
        
        /// <summary>
        /// Extracts only files. For one archive the output folder name removes one extension, or
        /// two for ".tar" archives: "data.zip" gives "data" and "data.tar.gz" gives "data.tar" and
        /// then "data". Several archives pass "*".
        /// </summary>
        public virtual void Extract()
        {
            string outputDirName;
            if (AbsolutePath == "") return;
            List<ListElement> selected = SyncGetSelectedElements().Where(l => l.Type == ListElementType.File).ToList();
            if (selected.Count == 0) return;
            if (selected.Count == 1)
            {
                outputDirName = Path.GetFileNameWithoutExtension(selected[0].Name);
                if (outputDirName.ToLower().EndsWith(".tar"))
                    outputDirName = Path.GetFileNameWithoutExtension(outputDirName);
            }
            else
                outputDirName = "*";
            string[] paths = selected.Select(l => l.Path).ToArray();
            object[] pass = new object[] { this.AbsolutePath, outputDirName, paths, 
                new JobDelegate((j) => ExtractDone(j, this.AbsolutePath, outputDirName, paths)) };
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
            var message = new Message("ExtractPrompt", pass, null);
            Engine.SendMessageToModule("7zip", message);
        }

        private void ExtractDone(Job j, string AbsolutePath, string outputDirName, string[] paths)
        {
        }
        private void ProcessExtracting(IPrompt p)
        {
            string dest = (p as Prompt).Value;
            string[] pass = (p as Prompt).Tag as string[];

            List<ListElement> selected = SyncGetSelectedElements();
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        public void DoExtracting(string dest, string pathToProcess, string startingPath, string absolutePath, string pass = null)
        {
        }

        /// <summary>
        /// Runs as a job on the module's queue when queuing is on. Images, recognized by their
        /// lower-cased extension without the dot (e.g. "Photo.JPG" gives "jpg"), go to the
        /// clipboard as pictures. Other files are read as text, and the clipboard is set on the
        /// main window's thread through Invoke.
        /// </summary>
        public virtual void CopyFilesContent()
        {
            var highlighted = SyncGetHighlightedElement();
            if (highlighted == null) return;
            Job job = new Job(Module.Name, "Copying content", "desc", j =>
            {
                try
                {
                    if (highlighted.Type == ListElementType.File)
                    {
                        string ext = Path.GetExtension(highlighted.Path).Replace(".", "").ToLower();
                        if (Array.IndexOf(ProtoImage.ImageFormats, ext) != -1)
                        {
                            try
                            {
                                Image img = ProtoImage.LoadFromFile(highlighted.Path);
                                Engine.OS.ClipboardSetImage(img);
                                Engine.Message = "Image copied successfully";
                                return;
                            }
                            catch (Exception e)
                            {
                                Engine.Message = "Couldn't copy image to clipboard: " + e.Message;
                                return;
                            }
                        }
                        else
                        {
                            string fileContent = File.OpenText(highlighted.Path).ReadToEnd();
                            GuiManager.MainWindow.Invoke(new Action(() => { Engine.OS.ClipboardSetText(fileContent); }));
                        }
                        Engine.Message = "File content copied successfully";
                    }
                    else
                        Engine.Message = "No file content copied";
                }
                catch (Exception e)
                {
                    Engine.Message = String.Format("Copying files content failed: {0}", e.Message);
                }
            });
            JobManager.StartNewJob(job, FileModule.QueueIDIfEnabled);
        }


        public virtual void SelectAll()
        {
            lock (elementList.SyncObject)
            {
                elementList.ToggleSelectAll();
            }
        }

        public virtual void InvertSelection()
        {
            lock (elementList.SyncObject)
            {
                elementList.InvertSelection();
            }
        }

        public virtual void ReSelect()
        {
            lock (elementList.SyncObject)
            {
                elementList.ReselectLast();
            }
        }

        /// <summary>
        /// If every selected element is a visible directory, visible files are selected next;
        /// otherwise visible directories are. TrueForAll is true for an empty selection, so the
        /// first use selects files and repeated use switches between files and folders.
        /// </summary>
        public virtual void SelectFilesOrFolders()
        {
            lock (elementList.SyncObject)
            {
                List<ListElement> selected = elementList.GetSelectedElements();
                bool wanted = selected.TrueForAll(l => { return l.Type == ListElementType.Directory && l.Visible; });
                this.elementList.DeselectAll();
                ListElementType type = wanted ? ListElementType.File : ListElementType.Directory;
                foreach (ListElement elm in this.elementList.Elements)
                {
                    if (elm.Visible && elm.Type == type)
                        elementList.ToggleSelectElement(elm);
                }
            }
        }

        public virtual void SelectElement()
        {
            lock (elementList.SyncObject)
            {
                elementList.ToggleSelectCurrentElement();
            }
        }

        public virtual void OpenCommandLineHere()
        {
            GuiManager.ToggleProtoVisibility();

            // The "runas" verb asks Windows for an elevated command prompt. It starts in the
            // current folder unless the tab shows the drive list.
            ProcessStartInfo psi = new ProcessStartInfo("cmd.exe");
            psi.LoadUserProfile = true;
            psi.Verb = "runas";
            if (AbsolutePath != "")
                psi.WorkingDirectory = AbsolutePath;
            Process.Start(psi);
        }

        public virtual void OpenFolderInNewTab()
        {
            // Opens the highlighted element's path in a new tab, whatever the element's type.
            ListElement elm = SyncGetHighlightedElement();
            if (elm != null)
                Engine.SendMessageToModule("FileManager", "OpenTabGoToLocation", elm.Path);
        }

        public virtual void DuplicateTab()
        {
            lock (elementList.SyncObject)
            {
                Message openTab = new Message("OpenTabGoToLocation", new object[] { AbsolutePath }, null);
                Engine.SendMessageToModule(Module.Name, openTab);
                // The new tab is read back from the message's first parameter after the call.
                // Highlight index and selected names are captured under this tab's lock before the
                // job starts.
                FileView nextTab = openTab.Parameters[0] as FileView;
                string dir = AbsolutePath;
                int highlighted = this.elementList.HighlightedElmIndex;
                List<string> selected = this.elementList.GetSelectedElements().Select(elm => elm.Name).ToList();
                // the new tab lists its folder in a job: select there once it is listed
                JobManager.StartNewJob(new Job(Module.Name, "Duplicating tab", "", false, j =>
                {
                    // Polls every 50 ms until the new tab has stopped loading and shows the same
                    // path, or the job is asked to stop. Then it restores the highlight by index
                    // and the selection by name.
                    while ((nextTab.readingDir || nextTab.AbsolutePath != dir) && !j.ShouldStop)
                        Thread.Sleep(50);
                    lock (nextTab.elementList.SyncObject)
                    {
                        nextTab.elementList.HighlightElement(highlighted);
                        foreach (string name in selected)
                            nextTab.elementList.ToggleSelectElement(name);
                    }
                }));
            }
        }

        /// <summary>
        /// Only the read is done under the lock. Callers use the returned element outside it.
        /// </summary>
        protected ListElement SyncGetHighlightedElement()
        {
            ListElement elm;
            lock (elementList.SyncObject)
            {
                elm = elementList.HighlightedElement;
            }
            return elm;
        }

        protected List<ListElement> SyncGetSelectedElements()
        {
            List<ListElement> elms;
            lock (elementList.SyncObject)
            {
                elms = elementList.SelectedElements;
            }
            return elms;
        }

        /// <summary>
        /// Used by LaunchFind, where an empty result means the whole current folder is searched.
        /// </summary>
        protected List<ListElement> SyncGetSelectedElementsWithoutHighlighted()
        {
            List<ListElement> elms;
            lock (elementList.SyncObject)
            {
                elms = elementList.GetSelectedElements();
            }
            return elms;
        }

        public virtual void ModifyElementInfo()
        {
            // The prompt needs at least one selected element; with none it is not opened.
            List<ListElement> elms = SyncGetSelectedElements();
            if (elms.Count == 0) return;
            var prompt = new ModifiyPropertiesPrompt(this, elms);
            prompt.TextInBackground = "info";
        }

        public virtual void GetElementInfo()
        {
            List<ListElement> elms = SyncGetSelectedElements();
            string[] paths = elms.Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "GetElementInfo", paths);
        }

        public virtual void RegexRename()
        {
            ListElement[] elms = this.SyncGetSelectedElements().ToArray();
            if (elms.Length == 0) return;
            RegexRenamePrompt rrp = new RegexRenamePrompt(this, "", "", null, elms);
            rrp.TextInBackground = "regex rename";
        }

        public virtual void Rename()
        {
            var elm = this.SyncGetHighlightedElement();
            if (elm == null) return;
            // The callback's parameters are: success flag at 0, message text at 1 and new path at
            // 2. The message text is shown even when the rename failed.
            var message = new Message("Rename", new string[] { elm.Path }, m2 =>
            {
                object[] pass = m2.Parameters;
                if ((bool)pass[0])
                {
                    string newPath = (string)pass[2];
                    string newName = PathOperator.GetName(newPath);
                    lock (elementList.SyncObject)
                    {
                        // The element is updated only when the new path is not listed yet. The
                        // highlight moves to the new name in both cases.
                        if (elementList.FindByPath(newPath) == null)
                        {
                            // the folder watcher may have taken the old entry out already
                            elm.Name = newName;
                            elm.Path = newPath;
                            elementList.Remove(elm);
                            elementList.AddElementSorted(elm);
                        }
                        elementList.HighlightElementExactly(newName, false);
                    }
                }
                Engine.Message = (string)pass[1];
            });
            Engine.SendMessageToModule(Module.Name, message);
        }

        /// <summary>
        /// Refuses names already used by a file or a folder. The name is highlighted either way, so
        /// an existing item of that name gets focus.
        /// </summary>
        public virtual void CreateDir()
        {
            ProvideFileNamePrompt prompt = new ProvideFileNamePrompt(this, "Please provide directory name: ", "", p =>
            {
                string name = (p as Prompt).Value;
                try
                {
                    string path = this.AbsolutePath + name;
                    if (File.Exists(path))
                    {
                        Engine.Message = "File with that name exists!";
                    }
                    else if (Directory.Exists(path))
                    {
                        Engine.Message = "Specified directory name exists!";
                    }
                    else
                    {
                        Directory.CreateDirectory(path);
                        Engine.Message = "Directory created";
                    }
                    this.HighlightFile(name);
                }
                catch (Exception e)
                {
                    Engine.Message = String.Format("Error while creating directory: {0}", e.Message);
                }
            }, AbsolutePath + 'x');//need to pass something longer than 0, so auto completion posiblities are matched, but not in filesystem
            prompt.TextInBackground = "new directory";
        }

        /// <summary>
        /// Refuses names already taken by a file or folder. File.Create is closed at once so no
        /// handle stays open on the new file, and the name is highlighted afterwards.
        /// </summary>
        public virtual void CreateEmptyFile()
        {
            Prompt prompt = new Prompt(this, "Please provide file name: ", "", p =>
            {
                string name = (p as Prompt).Value;
                try
                {
                    string path = this.AbsolutePath + name;
                    if (File.Exists(path))
                    {
                        Engine.Message = "File with that name exists!";
                    }
                    else if (Directory.Exists(path))
                    {
                        Engine.Message = "Specified directory name exists!";
                    }
                    else
                    {
                        File.Create(path).Close();
                        Engine.Message = "Empty file created";
                    }

                    this.HighlightFile(name);
                }
                catch (Exception e)
                {
                    Engine.Message = String.Format("Error while creating file: {0}", e.Message);
                }
            });
            prompt.TextInBackground = "new file";
        }

        /// <summary>
        /// Sends the selected paths to the module to put on the clipboard, then clears the
        /// selection so the next action starts fresh.
        /// </summary>
        public virtual void CopyFilename()
        {
            string[] files = this.SyncGetSelectedElements().Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "CopyFilenameToClipboard", files);
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        public virtual void AddFilename()
        {
            string[] files = this.SyncGetSelectedElements().Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "AddFilenameToClipboard", files);
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        public virtual void AddPath()
        {
            string[] files = this.SyncGetSelectedElements().Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "AddPathToClipboard", files);
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        public virtual void CopyPath()
        {
            string[] files = this.SyncGetSelectedElements().Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, "CopyPathToClipboard", files);
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        public virtual void DeleteToRecycleBin()
        {
            SendDeleteMessage("DeleteToRecycleBin");
        }

        /// <summary>
        /// Common path for the delete commands. With no selection nothing happens. On the drive
        /// list the command ejects the highlighted drive instead. Otherwise the selected paths go
        /// to the module under the given delete type, and the selection is cleared.
        /// </summary>
        private void SendDeleteMessage(string deleteType)
        {
            List<ListElement> selectedOnes = this.SyncGetSelectedElements();
            if (selectedOnes.Count == 0) return;
            if (this.AbsolutePath == "")
            {
                EjectDrive();
                return;
            }
            string[] files = selectedOnes.Select(l => l.Path).ToArray();
            Engine.SendMessageToModule(Module.Name, deleteType, files);
            lock (elementList.SyncObject)
            {
                this.elementList.DeselectAll();
            }
        }

        /// <summary>
        /// Runs as a job on the queue when queuing is on. Tabs inside the drive are closed before
        /// ejecting so none of them keeps using it. The drive list is reloaded only if this tab
        /// still shows it.
        /// </summary>
        private void EjectDrive()
        {
            Job job = new Job(this.Module.Name, "Ejecting drive", "desc", true, j =>
            {
                // Uses the element highlighted when the job runs, not the selection that triggered
                // the eject.
                string root = SyncGetHighlightedElement().Path;
                DriveInfo d = new DriveInfo(root);
                FileModule.CloseEveryTabThatBeginsWith(root);
                if (EjectMedia.Eject(root))
                {
                    Engine.Message = String.Format("Drive '{0}' ejected successfully", root);
                    if(this.AbsolutePath == "")
                        this.RefreshDirContent();
                }
                else
                {
                    Engine.Message = "Error while ejecting drive - check if it's not in use";
                }
                j.Progress = 100;
            });
            JobManager.StartNewJob(job, FileModule.QueueIDIfEnabled);
        }

        public virtual void DeleteForever()
        {
            SendDeleteMessage("DeleteForever");
        }

        public virtual void SecureDelete()
        {
            SendDeleteMessage("SecureDelete");
        }

        /// <summary>
        /// Moves the files on the clipboard into the current folder; the drive list cannot be a
        /// target.
        /// </summary>
        public virtual void Move()
        {
            if (this.AbsolutePath == "")
            {
                Engine.Message = "Can't move here";
                return;
            }

            string[] files = Utils.GetFileListFromClipboard();
            if (files.Length == 0)
                return;
            ThreadMove(files);
        }

        /// <summary>
        /// Returns without moving when every file already lives in this folder, compared
        /// case-insensitively, e.g. moving "c:\a\x.txt" into "c:\a\". The destination is captured
        /// before the job starts, so moving to another folder in the meantime does not change the
        /// target.
        /// </summary>
        private void ThreadMove(string[] files)
        {
            bool allInTheSameDir = Array.TrueForAll(files, path => { return this.AbsolutePath.ToLower() == PathOperator.GetParentDirPath(path).ToLower(); });
            if (allInTheSameDir) return;//temporary solution

            string destination = this.AbsolutePath;

            Job job = new Job(this.Module.Name, "Moving", "desc", j =>
            {
                DoMoving(files, destination, j);
            });
            JobManager.StartNewJob(job, FileModule.QueueIDIfEnabled);
        }

        /// <summary>
        /// Same drive letter (first character): the item is moved in place through FileOperations.
        /// Different drive: it is copied with the free-space check and the source is deleted only
        /// if the copy reports no error. The first failed copy stops the remaining items.
        /// </summary>
        public virtual void DoMoving(string[] filePaths, string destination, Job job)
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();
                string lastFile = null;
                int filesMoved = 0, dirsMoved = 0;
                int filesCount = 0, dirsCount = 0;
                foreach (string path in filePaths)
                {
                    if (File.Exists(path))
                    {
                        filesCount++;
                        if (path[0] == destination[0])
                        {
                            if (FileOperations.Instance.Move(path, destination + PathOperator.GetName(path)))
                            {
                                filesMoved++;
                            }
                        }
                        else
                        {
                            string err;
                            string summary;
                            if (DoCopying(new string[] { path }, destination, out err, out summary, job, true) && !job.ErrorOccured)
                            {
                                File.Delete(path);
                                filesMoved++;
                            }
                            else
                            {
                                Engine.Message = String.Format("Error while moving: {0}", err);
                                return;
                            }
                        }
                    }
                    else if (Directory.Exists(path))
                    {
                        dirsCount++;
                        if (destination[0] == path[0])
                        {
                            if (FileOperations.Instance.Move(path, destination + PathOperator.GetName(path)))
                            {
                                dirsMoved++;
                            }
                        }
                        else
                        {
                            string err;
                            string summary;
                            if (DoCopying(new string[] { path }, destination, out err, out summary, job, true) && !job.ErrorOccured)
                            {
                                Directory.Delete(path, true);
                                dirsMoved++;
                            }
                            else
                            {
                                Engine.Message = String.Format("Error while moving: {0}", err);
                                return;
                            }
                        }
                    }
                    lastFile = path;
                }
                // Example texts: 2 files and no folders gives "Moved 2/2 files <time>"; files and
                // folders give "Moved 2/3 files, 1/1 dirs <time>". The ", " is removed when there
                // are no folders.
                string filesStr = "{0}/{2} files, ";
                string dirsStr = "{1}/{3} dirs";
                if (filesCount == 0) filesStr = "";
                if (dirsCount == 0)
                {
                    dirsStr = "";
                    filesStr = filesStr.Replace(", ", "");
                }
                string message = String.Format("Moved " + filesStr + dirsStr + " {4}", filesMoved, dirsMoved, filesCount, dirsCount, sw.ToLongElapsedString());
                Engine.Message = message;
                // Highlights the last processed item in the target folder, or queues it until the
                // watcher lists it.
                HighlightFile(PathOperator.GetName(lastFile), destination);
            }
            catch (Exception e)
            {
                Engine.Message = String.Format("Error while moving: {0}", e.Message);
            }
        }

        /// <summary>
        /// Copies files and whole folder trees into destination and returns false with an error
        /// text on failure. The out summary reports bytes, file and folder counts, free space, time
        /// and speed. job.ErrorOccured is set when any count or the byte total does not match.
        /// </summary>
        private bool DoCopying(string[] filePaths, string destination, out string error, out string summary, Job job, bool checkSize)
        {
            string path;
            try
            {
                long totalSize = 0;
                long totalCount = 0;
                char destDrive = destination[0];
                long freeSize = new DriveInfo(destDrive.ToString()).AvailableFreeSpace;
                // Sizes and file counts come from DriveElement. Example: 1 GB free and 3 GB needed
                // fails with a message to free up 2 GB. Without this check totalSize and
                // totalCount stay 0, so progress shows 0 percent and the size match is not tested
                // at the end.
                if (checkSize)
                {//check for the free space
                    job.Name = "Checking available space";

                    foreach (string file in filePaths)
                    {
                        DriveElement elm = new DriveElement(file);
                        totalSize += elm.Size;
                        totalCount += elm.FileCount;
                    }
                    if (freeSize < totalSize)
                    {
                        error = String.Format("Insufficient disk space, free up: {0}", Utils.SizeToString(totalSize - freeSize));
                        summary = "";
                        return false;
                    }
                    else
                        Engine.Message = String.Format("You'll have {0} free space on {1}: left after copying.",
                            Utils.SizeToString(freeSize - totalSize), destination[0]);
                }

                var sw = new Stopwatch();
                sw.Start();
                job.Name = "Copying...";

                long copiedSize = 0;
                long fileCounter = 0, dirCounter = 0, copiedDirs = 0, copiedFiles = 0;
                List<string> tempSelection = new List<string>();
                foreach (string file in filePaths)
                {
                    // Cancelling through the job throws. The general catch turns that into a false
                    // return with an error.
                    if (job.ShouldStop)
                        throw new Exception();
                    path = file;
                    if (File.Exists(file))
                    {
                        path = destination + PathOperator.GetName(file);
                        //count name duplicates
                        if (file == path)
                        {
                            // Copying a file onto itself makes a numbered copy. Digits right
                            // before the last dot are increased: "photo07.jpg" becomes
                            // "photo08.jpg", or "photo09.jpg" if that exists. A name with no such
                            // digits gets "01", so "notes.txt" becomes "notes01.txt". minDigits
                            // keeps the zero padding width.
                            Regex reg = new Regex(@"[^\d]*(\d+)\.[^\.]*$");
                            int newNumber = 1, minDigits = 2;
                            string filename = Path.GetFileNameWithoutExtension(file);//without last indexer
                            string ext = Path.GetExtension(file);
                            Match mat = reg.Match(path);
                            if (mat.Success)
                            {
                                filename = Path.GetFileNameWithoutExtension(file.Remove(mat.Groups[1].Index, mat.Groups[1].Length));
                                minDigits = mat.Groups[1].Value.Length;
                                newNumber = Int32.Parse(mat.Groups[1].Value) + 1;
                            }
                            do
                            {
                                path = destination + filename + newNumber.ToString().PadLeft(minDigits, '0') + ext;
                                ++newNumber;
                            }
                            while (File.Exists(path));
                        }
                        ++fileCounter;
                        // The target file is created empty first when it does not exist yet.
                        if (!File.Exists(path))
                            File.Create(path).Close();
                        // With exactly one counted file, its new name is highlighted in the target
                        // folder. This only happens when the size check ran and filled totalCount.
                        if (totalCount == 1)
                            HighlightFile(PathOperator.GetName(path), destination);

                        // Collects new top-level names that land in the watched folder on screen,
                        // so they can be selected after the copy.
                        if (this.AbsolutePath == PathOperator.GetParentDirPath(path) && watcher != null)
                            tempSelection.Add(PathOperator.GetName(path));

                        if (ProtoFileCopy(file, path, ref copiedSize, totalSize, fileCounter, totalCount, job))
                        {
                            copiedFiles++;
                        }
                    }
                    else if (Directory.Exists(file))
                    {
                        dirCounter++;

                        string name = PathOperator.GetName(file);
                        path = destination + name + Path.DirectorySeparatorChar;
                        //count name duplicates
                        if (file == path)
                        {
                            // A folder copied into its own parent is numbered the same way, from
                            // trailing digits: "backup3" gives "backup4", and "docs" gives
                            // "docs01".
                            Regex reg = new Regex(@"[^\d]*(\d+)$");
                            int newNumber = 1, minDigits = 2;
                            Match mat = reg.Match(name);
                            if (mat.Success)
                            {
                                name = name.Remove(mat.Groups[1].Index, mat.Groups[1].Length);
                                minDigits = mat.Groups[1].Value.Length;
                                newNumber = Int32.Parse(mat.Groups[1].Value) + 1;
                            }
                            do
                            {
                                path = destination + name + newNumber.ToString().PadLeft(minDigits, '0') + Path.DirectorySeparatorChar;
                                ++newNumber;
                            }
                            while (Directory.Exists(path));
                        }

                        DirectoryInfo dir = new DirectoryInfo(file);
                        DirectoryInfo newDir = new DirectoryInfo(path);
                        newDir.Create();
                        if (newDir.Exists)
                            copiedDirs++;

                        if (this.AbsolutePath == PathOperator.GetParentDirPath(path) && watcher != null)
                            tempSelection.Add(PathOperator.GetName(path));

                        // The whole subfolder tree is created first, so empty folders are copied
                        // too. Each one counts toward dirCounter and, once it exists, toward
                        // copiedDirs.
                        DirectoryInfo[] subDirs = dir.GetDirectories("*", SearchOption.AllDirectories);
                        dirCounter += subDirs.Length;
                        foreach (DirectoryInfo subDir in subDirs)
                        {
                            DirectoryInfo emptySubDir = new DirectoryInfo(path + subDir.FullName.Substring(file.Length));
                            emptySubDir.Create();
                            if (emptySubDir.Exists)
                                copiedDirs++;
                        }

                        FileInfo[] files = dir.GetFiles("*", SearchOption.AllDirectories);
                        int partFilesCopied = 0;
                        foreach (FileInfo fileF in files)
                        {
                            fileCounter++;
                            // Removing the source folder path from the full file name leaves the
                            // relative part, which is appended to the new folder path.
                            string newPath = path + fileF.FullName.Replace(file, "");

                            if (ProtoFileCopy(fileF.FullName, newPath, ref copiedSize, totalSize, fileCounter, totalCount, job))
                            {
                                copiedFiles++;
                                partFilesCopied++;
                            }
                        }
                    }
                }

                // Selects the new items only when more than one landed in the visible folder; a
                // single item was highlighted instead.
                if (tempSelection.Count > 1)
                {
                    lock (elementList.SyncObject)
                    {
                        foreach (string name in tempSelection)
                        {
                            ListElement elm = elementList.FindByName(name);
                            if (elm != null)
                                elementList.ToggleSelectElement(elm);
                        }
                    }
                }

                sw.Stop();
                summary = String.Format("{0} copied: ", Utils.SizeToString(copiedSize));
                if (fileCounter > 0) summary += String.Format("{0}/{1} files ", copiedFiles, fileCounter);
                if (dirCounter > 0) summary += String.Format("{0}/{1} dirs ", copiedDirs, dirCounter);
                // Any missing file or folder, or a byte total that differs from the measured size
                // when that size is known, marks the job as failed.
                job.ErrorOccured = (fileCounter != copiedFiles || dirCounter != copiedDirs || (totalSize > 0 && copiedSize != totalSize));

                // Bytes per tick times ticks per second: 100,000,000 bytes in 20,000,000 ticks (2
                // s) gives 5 × 10,000,000 = 50,000,000 bytes per second.
                long sizePerSecond = copiedSize / sw.Elapsed.Ticks * TimeSpan.FromSeconds(1).Ticks;
                string averageSpeedStr = Utils.SizeToString(sizePerSecond) + "/sec";
                error = "";
                summary += String.Format("{0} free on {1}: {2} {3}", Utils.SizeToString(new DriveInfo(destination[0].ToString()).AvailableFreeSpace), 
                    destination[0], sw.ToLongElapsedString(), averageSpeedStr);
            }
            catch (OperationCanceledException operationCancelEx)
            {
                // Cancellation and thread aborts also cancel the copier so the running file copy
                // stops, and return false with the exception's message.
                copier.Cancel();
                summary = "";
                error = operationCancelEx.Message;
                return false;
            }
            catch (ThreadAbortException threadEx)
            {
                copier.Cancel();
                summary = "";
                error = threadEx.Message;
                return false;
            }
            catch (Exception e)
            {
                error = e.Message;
                summary = "";
                Engine.Log(e, true);
                return false;
            }
            return true;
        }

        public virtual void Copy()
        {
            DoCopy(true);
        }

        public virtual void CopyWithoutSizeCheck()
        {
            DoCopy(false);
        }

        /// <summary>
        /// An image on the clipboard takes priority: it is saved into the current folder under a
        /// new name built from ImageName and ImageFormat, in the format that matches the extension.
        /// Otherwise the clipboard's file list is copied.
        /// </summary>
        public virtual void DoCopy(bool checkSize)
        {
            if (AbsolutePath == "") return;
            if (Clipboard.ContainsImage())
            {
                try
                {
                    Image img = Clipboard.GetImage();
                    string dest = Utils.GetNewFileName(String.Format("{0}{1}.{2}", absolutePath, ImageName, ImageFormat));
                    string nameOfFile = PathOperator.GetName(dest);
                    img.Save(dest, FileOperations.Instance.GetImageFormat(PathOperator.GetExtension(nameOfFile)));
                    HighlightFile(nameOfFile, this.AbsolutePath);
                    Engine.Message = String.Format("Image saved as: {0}", nameOfFile);
                }
                catch
                {
                    Engine.Message = "Image in clipboard is corrupted, can't proceed.";
                }
                return;
            }
            string[] files = Utils.GetFileListFromClipboard();

            if (files.Length == 0)
                return;
            ThreadCopy(files, checkSize);
        }

        /// <summary>
        /// The destination is captured before the job starts, so changing folders during the copy
        /// does not change the target.
        /// </summary>
        private void ThreadCopy(string[] files, bool checkSize)
        {
            string destination = this.AbsolutePath;

            Job job = new Job(this.Module.Name, "Copying...", "desc", j =>
            {
                string error = "";
                string summary = "";
                if (!DoCopying(files, destination, out error, out summary, j, checkSize))
                {
                    Engine.Message = "Error while copying: " + error;
                    return;
                }
                Engine.Message = summary;
            });
            JobManager.StartNewJob(job, FileModule.QueueIDIfEnabled);
        }

        /// <summary>
        /// My own copy method
        /// </summary>
        private bool ProtoFileCopy(string from, string to, ref long copiedSize, long totalSize, long fileNum, long fileCount, Job job)
        {
            return copier.Copy(@from, to, ref copiedSize, totalSize, fileNum, fileCount, FeedBack, job);
        }
        
        /// <summary>
        /// Progress callback for each copy. The first call only starts a Stopwatch kept in job.Tag.
        /// After that, job progress, name and ETA are updated when more than one second has passed
        /// or the copy reached 100 percent.
        /// </summary>
        private CopyProgressResult FeedBack(long copiedSize, long totalSize, long fileNum, long fileCount, Job job)
        {
            if (job.Tag == null)
            {
                job.Tag = new Stopwatch();
                (job.Tag as Stopwatch).Start();
                return CopyProgressResult.ProgressContinue;
            }
            // Percent of all bytes: 250 of 1000 copied gives 25. It stays 0 when no total size is
            // known.
            uint per = totalSize > 0 ? (uint)((double)copiedSize / (double)totalSize * 100) : 0;
            if ((job.Tag as Stopwatch).ElapsedMilliseconds > 1000 || per >= 100)
            {
                job.Progress = per;
                job.Name = String.Format("Copying {0}/{1}", fileNum, fileCount);
                (job.Tag as Stopwatch).Reset();
                (job.Tag as Stopwatch).Start();
                // ETA is the time per byte since the job started times the bytes left: 4000 ms for
                // 1,000,000 bytes is 0.004 per byte, and with 3,000,000 bytes left that gives
                // 12000.
                double perMilisec = (DateTime.Now - job.StartedDate).TotalMilliseconds / copiedSize;
                job.ETA = (int)(perMilisec * Math.Max(totalSize - copiedSize, 0));
            }
            return CopyProgressResult.ProgressContinue;
        }

        /// <summary>
        /// Reloads the current folder while keeping the filter and the highlighted index. At the
        /// network root, the host cache and the list are cleared first so the hosts are looked up
        /// again.
        /// </summary>
        internal virtual void RefreshDirContent()
        {
            if (this.AbsolutePath == @"\\") { networkDrives.Clear(); lock (elementList.SyncObject) elementList.Clear(); }
            string oldFilter = Filter;
            int highlightedIndex = this.elementList.HighlightedElmIndex;
            this.GoToDir(AbsolutePath, oldFilter, highlightedIndex);
        }

        public virtual void RefreshView()
        {
            RefreshDirContent();
            Engine.Message = "Directory content refreshed";
        }

        public virtual void SelectFromClipboard()
        {
            string[] list = Utils.GetFileListFromClipboard();
            // Reduces rooted paths to their names, so both full paths and bare names on the
            // clipboard match elements in this folder.
            list = list.Select(n => Path.IsPathRooted(n) ? PathOperator.GetName(n) : n).ToArray();
            int selCount = 0;
            lock (elementList.SyncObject)
            {
                foreach (string fileName in list)
                    if (elementList.ToggleSelectElement(fileName)) selCount++;
            }
            Engine.Message = String.Format("Selection from clipboard {0}/{1}", selCount, list.Length);
        }

        /// <summary>
        /// Creates one empty file per clipboard name in the current folder; names that fail are
        /// skipped and not counted. Then the names are toggled in the selection.
        /// </summary>
        public virtual void CreateMassiveFiles()
        {
            string[] list = Utils.GetFileListFromClipboard();
            list = list.Select(n => Path.IsPathRooted(n) ? PathOperator.GetName(n) : n).ToArray();
            int createdCount = 0;
            foreach (string fileName in list)
            {
                try
                {
                    File.Create(this.AbsolutePath + fileName).Close();
                    createdCount++;
                }
                catch { continue; }
            }
            lock (elementList.SyncObject)
            {
                foreach (string fileName in list)
                    elementList.ToggleSelectElement(fileName);
            }
            Engine.Message = String.Format("Massive creation of files - {0}/{1} created", createdCount, list.Length);
        }

        /// <summary>
        /// Same as CreateMassiveFiles but for folders. Rooted paths are reduced to their last name
        /// before the folders are created.
        /// </summary>
        public virtual void CreateMassiveFolders()
        {
            string[] list = Utils.GetFileListFromClipboard();
            for (int i = 0; i < list.Length; ++i)
                if (Path.IsPathRooted(list[i]))
                    list[i] = PathOperator.GetName(list[i]);
            int createdCount = 0;
            foreach (string fileName in list)
            {
                try
                {
                    Directory.CreateDirectory(this.AbsolutePath + fileName);
                    createdCount++;
                }
                catch { continue; }
            }
            lock (elementList.SyncObject)
            {
                foreach (string fileName in list)
                    elementList.ToggleSelectElement(fileName);
            }

            Engine.Message = String.Format("Massive creation of directories - {0}/{1} created", createdCount, list.Length);
        }

        public virtual void GoToDirFromClipboard()
        {
            string[] list = Utils.GetFileListFromClipboard();
            if (list.Length == 0) return;
            // Uses only the first clipboard entry, with surrounding spaces and double quotes
            // removed.
            string path = list[0].Trim().Trim('\"').Trim();
            string name = "";
            // A path without a trailing separator is treated as a file: its folder is opened with
            // the file name as both filter and highlight.
            if(!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                //file
                name = PathOperator.GetName(path);
                path = PathOperator.GetParentDirPath(path);
            }

            try
            {
                // Relative paths are resolved against the current folder. IsPathRooted throws on
                // invalid characters, which ends up as the format message.
                if (!Path.IsPathRooted(path))
                    path = this.AbsolutePath + path;
            }
            catch
            {
                Engine.Message = "Invalid path format";
                return;
            }

            if (Directory.Exists(path))
            {
                if(name != "")
                    GoToDir(path, name, name);
                else
                    GoToDir(path);
            }
            else
            {
                // For a missing folder, the deepest existing prefix is opened. Example: for
                // "c:\a\b\c\" with only "c:\a\" on disk, the walk checks "c:\", "c:\a\", then
                // "c:\a\b\", stops, and opens "c:\a\". The not-found message is shown as well.
                string[] splitted = path.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                if (splitted.Length > 0)
                {
                    string temporaryPath = path.StartsWith(Path.DirectorySeparatorChar.ToString()) ? Path.DirectorySeparatorChar.ToString() : "";
                    string temporaryPathToGo = "";
                    foreach (string part in splitted)
                    {
                        temporaryPathToGo = temporaryPath;
                        temporaryPath += part + Path.DirectorySeparatorChar;
                        if (!Directory.Exists(temporaryPath)) break;
                    }
                    if (Directory.Exists(temporaryPathToGo))
                        GoToDir(temporaryPathToGo);
                }
                Engine.Message = String.Format("Path '{0}' couldn't be found", path);
            }
        }

        public virtual void OffsetRight()
        {
            lock (elementList.SyncObject)
            {
                this.elementList.MoveToNextColumn();
            }
        }

        public virtual void OffsetLeft()
        {
            lock (elementList.SyncObject)
            {
                this.elementList.MoveToPrevColumn();
            }
        }

        /// <summary>
        /// Opens Explorer with the highlighted element selected, or the current folder when nothing
        /// is highlighted, and hides this window. If Explorer fails to start, a message is shown.
        /// </summary>
        public virtual void OpenFolderInExplorer()
        {
            Process load = new Process();
            try
            {
                ListElement elm = this.SyncGetHighlightedElement();
                if (elm != null)
                    load.StartInfo = new ProcessStartInfo("explorer.exe", String.Format("/select, \"{0}\"", elm.Path));
                else
                    load.StartInfo = new ProcessStartInfo("explorer.exe", String.Format("\"{0}\"", AbsolutePath));
                load.StartInfo.LoadUserProfile = true;
                load.Start();
                GuiManager.IsProtoVisible = false;
            }
            catch
            {
                Engine.Message = "Can't open directory in explorer";
            }
        }

        public virtual void OpenWithProgram()
        {
            List<ListElement> chosenEls = SyncGetSelectedElements();
            if (chosenEls.Count == 0) return;
            Engine.SendMessageToModule("AppLauncher", "OpenFilesWith", chosenEls.Select(el => el.Path).ToArray());
        }

        /// <summary>
        /// Sends the selected paths to the module's Execute handler. Double-click uses this too.
        /// </summary>
        public virtual void ExecuteElm()
        {
            List<ListElement> selectedFiles = this.SyncGetSelectedElements();
            Engine.SendMessageToModule(Module.Name, "Execute", selectedFiles.Select(e => e.Path).ToArray());
        }

        /// <summary>
        /// apply selection filter
        /// </summary>
        public virtual bool ApplyFilter()
        {
            // Always returns true, so ProcessKey can return its result as "key handled".
            lock (elementList.SyncObject)
            {
                elementList.ApplyFilter(Filter);
            }
            return true;
        }

        public virtual void GoUp()
        {
            // A non-empty filter is cleared first; only with an empty filter does GoUp change
            // folders. The network root goes up to the drive list, and the drive list with no
            // filter does nothing.
            if (this.AbsolutePath == "" && Filter == "") return;
            if (Filter == "")
            {
                if (this.AbsolutePath == @"\\")
                {
                    this.GoToDir(@"");
                    return;
                }
                this.GoToDir(PathOperator.GetParentDirPath(AbsolutePath));
            }
            else
            {
                this.Filter = "";
                this.ApplyFilter();
            }
        }


        #endregion

        #region session methods

        public override void LoadSession(XmlNode node)
        {
            bool modified = false;
            // Coloring is static, so the last tab restored decides it for all tabs.
            FileView.UseColoring = Utils.SetFromAttribute<bool>(node, "coloring", false, ref modified);
            string filter = node.Attributes["filter"].Value;
            string focus = node.Attributes["focus"].Value;
            // The filter, highlight and selection are restored in the load callback, after the
            // folder has been listed. Saved names that are no longer there are just not found.
            this.GoToDir(node.Attributes["dir"].Value, () =>
            {
                this.Filter = filter;
                this.ApplyFilter();
                elementList.HighlightElement(focus);
                foreach (XmlNode n in node.ChildNodes)
                {
                    if (n.Name == "select")
                        elementList.ToggleSelectElement(n.InnerText);
                }
            });
        }

        public override void SaveSession(XmlTextWriter writer)
        {
            // Writes the same attributes and "select" elements that LoadSession reads back.
            writer.WriteAttributeString("dir", this.AbsolutePath);
            writer.WriteAttributeString("focus", elementList.HighlightedElement == null ? "" : elementList.HighlightedElement.Name);
            writer.WriteAttributeString("filter", this.Filter);
            writer.WriteAttributeString("coloring", UseColoring.ToString());
            foreach (ListElement e in elementList.GetSelectedElements())
                writer.WriteElementString("select", e.Name);
        }

        #endregion

        public override void DrawView(Graphics g)
        {
            // While a slow sort runs, only the waiting message is drawn, centred in the main
            // window. The command line is drawn in both cases.
            if (blockView)
            {
                Rectangle mainWindowRect = GuiManager.GetMainWindowRect();
                GuiManager.Layout.DrawLabel(g, blockingMessage, "promptValue", "highlighted", "background", mainWindowRect.Width / 2, mainWindowRect.Height / 2, TextAlign.Center);
            }
            else
            {
                lock (elementList.SyncObject)
                {
                    elementList.Draw(g);
                }
            }
            this.cmdLine.DrawCommandLine(g);
        }
    }
}
