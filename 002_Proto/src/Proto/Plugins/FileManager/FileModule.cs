/*
 * Connects the file manager to the module system. It reports fixed module metadata and moves its
 * XML settings into and out of static fields on FileView, RegexRenamePrompt,
 * ModifiyPropertiesPrompt and ProtoContextMenu. It maps keys to action names and answers action
 * messages. Handlers read their input from Message.Parameters, usually a string[] of paths. They
 * hand results back by replacing Parameters on the same message or by calling OnFinishedCallback.
 * Deleting files and measuring sizes run as background Jobs, queued on this module's queue when
 * FileView.queueEnabled is set. Open tabs are found through OpenedTabs, and Undo reopens locations
 * saved in ClosedTabs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Xml;
using System.Linq;
using Monitor.Core.Utilities;
using System.Threading;
using System.Timers;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Its public methods that take a Message are action targets; Execute, for example, reaches
    /// OpenTabGoToLocation by that method name through Engine.SendMessageToModule.
    /// </summary>
    public class FileModule : Module
    {
        /// <summary>
        /// A stack of folder locations. Undo takes the last entry, removes it, and reopens it in a
        /// new tab, so the most recently added location comes back first.
        /// </summary>
        internal List<string> ClosedTabs = new List<string>();
        /// <summary>
        /// When it has been set, UnloadModule stops it, disposes it and sets it back to null.
        /// </summary>
        private System.Timers.Timer fileWatcherTimer;

        /// <summary>
        /// This string is the key that QueueIDIfEnabled and CloseEveryTabThatBeginsWith pass to
        /// ModuleManager.GetModule, and jobs created here also use it as their owner name.
        /// </summary>
        public override string Name
        {
            get { return "FileManager"; }
        }

        public override bool Disabled
        {
            get { return false; }
        }

        public override string ModuleDescription
        {
            get { return "Use arrows to move."; }
        }

        public override bool AllowOnlyOneInstance
        {
            get { return false; }
        }

        /// <summary>
        /// CreateNewTab casts the base result with "as FileView", which relies on this type.
        /// </summary>
        public override Type TabType
        {
            get { return typeof(FileView); }
        }

        /// <summary>
        /// PreparePluginForUsage checks this flag before it writes default settings.
        /// </summary>
        public override bool HasSettings
        {
            get { return true; }
        }

        /// <summary>
        /// A static property, so it gets the live instance through ModuleManager instead of using
        /// this. It returns 0 when FileView.queueEnabled is off, otherwise the module's QueueID.
        /// Delete and GetElementInfo pass its value to JobManager.StartNewJob.
        /// </summary>
        public static int QueueIDIfEnabled
        {
            get
            {
                if (!FileView.queueEnabled)
                    return 0;
                else
                    return ModuleManager.GetModule("FileManager").QueueID;
            }
        }

        public override string VersionNumber
        {
            get { return "0.7"; }
        }

        public override void RegisterPluginExtensions()
        {
           
        }

        /// <summary>
        /// With no settings file on disk, LoadSettings(null) skips every node-guarded block, and
        /// each SetFromAttribute call falls back to its default, so the fields are set to defaults.
        /// </summary>
        protected override void PreparePluginForUsage()
        {
            // only the file manager's own settings: the modules built on it keep theirs apart
            if (HasSettings && !File.Exists(SettingsFile))
                LoadSettings(null);
        }

        /// <summary>
        /// Groups are cleared first, so loading the settings again replaces the regex rename list
        /// instead of adding to it. The expected shape matches what SaveSettings writes:
        /// rename/group[name]/def[regex, replace], kept in file order.
        /// </summary>
        protected override void LoadSettings(XmlNode node)
        {
            // reg. expr. replacements
            RegexRenamePrompt.groups.Clear();
            if (node != null && node["rename"] != null)
            {
                foreach (XmlNode x in node["rename"].ChildNodes)
                {
                    string name = x.Attributes["name"].Value;
                    List<KeyValuePair<string, string>> data = new List<KeyValuePair<string, string>>();

                    foreach (XmlNode def in x.ChildNodes)
                        data.Add(new KeyValuePair<string, string>(def.Attributes["regex"].Value, def.Attributes["replace"].Value));

                    RegexRenamePrompt.groups.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, data));
                }
            }

            // Seeded from the current flag and passed by ref to every SetFromAttribute call, so
            // any of them can raise it. The final value is stored back at the end of the method.
            bool modified = SettingsNeedSaving;

            FileView.ImageFormat = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "clipboard", "imageFormat", "jpg", ref modified);
            FileView.ImageName = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "clipboard", "imageName", "screenshot", ref modified);

            FileView.DefaultCompression = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "compression", "defaultType", "zip", ref modified);

            FileView.CheckOldDrives = Proto.Core.Utilities.Utils.SetFromAttribute<bool>(node, "drives", "checkOldDrives", false, ref modified);
            FileView.RefreshDrivesInterval = Proto.Core.Utilities.Utils.SetFromAttribute<int>(node, "drives", "refreshTime", 200, ref modified);

            FileView.SecureDeleteIterations = Proto.Core.Utilities.Utils.SetFromAttribute<int>(node, "delete", "secureDeleteIterations", 3, ref modified);

            FileView.CopyHandler = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "copying", "handler", "Proto", ref modified);

            ModifiyPropertiesPrompt.GetDataRegex = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "file-ext", "getDataRegex", @"<div id=""extended-info"">.+?</div>\n\n", ref modified);
            ModifiyPropertiesPrompt.TrimDataRegex = Proto.Core.Utilities.Utils.SetFromAttribute<string>(node, "file-ext", "trimDataRegex", @"<strong>(.+?)</strong>(.+?)</?div>", ref modified);

            // FileView.ExtColors is replaced only when a colors element exists; otherwise the
            // current collection stays. Each def is parsed on its own, so a malformed one is
            // dropped by the empty catch while the others still load.
            if (node != null && node["colors"] != null)
            {
                ExtColorCollection colors = new ExtColorCollection();
                foreach (XmlNode x in node["colors"].ChildNodes)
                {
                    try
                    {
                        string color = x.Attributes["color"].Value;
                        // SaveSettings strips the '#', and ColorTranslator.FromHtml needs it to
                        // read hex, so it is added back here. Example: color="FF8000" ext="jpg,
                        // png" becomes "#FF8000" with extensions [jpg, png], because both space
                        // and comma separate entries and empty pieces are removed.
                        if (!color.StartsWith("#"))
                            color = "#" + color;
                        string[] exts = x.Attributes["ext"].Value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        colors.Add(new ExtColor(exts, System.Drawing.ColorTranslator.FromHtml(color)));
                    }
                    catch { }
                }

                FileView.ExtColors = colors;
            }

            // Entries overwrite the shared shortcuts dictionary key by key, and it is not cleared
            // first, so keys missing from the file keep their current values. An entry lacking key
            // or val is skipped.
            if (node != null && node["contextMenuShortcuts"] != null)
            {
                foreach (XmlNode x in node["contextMenuShortcuts"].ChildNodes)
                {
                    try
                    {
                        ProtoCore.Plugins.FileManager.ProtoContextMenu.shortcuts[x.Attributes["key"].Value] = x.Attributes["val"].Value;
                    }
                    catch { }
                }
            }

            SettingsNeedSaving = modified;
        }

        /// <summary>
        /// Element order and the XML comments are only for people reading the file. LoadSettings
        /// looks elements up by name, so their order does not matter when reading. Booleans are
        /// written with ToString and come back through SetFromAttribute&lt;bool&gt;.
        /// </summary>
        protected override void SaveSettings(XmlWriter writer)
        {
            // The list of valid image formats comes from ProtoImage.ImageFormats at save time, so
            // the comment tracks whatever formats that array holds.
            writer.WriteComment(" image formats: " + String.Join("/", ProtoImage.ImageFormats) + " ");
            writer.WriteStartElement("clipboard");
            writer.WriteAttributeString("imageFormat", FileView.ImageFormat);
            writer.WriteAttributeString("imageName", FileView.ImageName);
            writer.WriteEndElement();

            writer.WriteComment(" compression types: 7z/zip/gzip/bzip2/tar (unpacking supports also: rar/cab/iso/arj/lzh/chm/msi/wim/z/cpio/rpm/deb/nsis) ");
            writer.WriteStartElement("compression");
            writer.WriteAttributeString("defaultType", FileView.DefaultCompression);
            writer.WriteEndElement();

            writer.WriteComment(" secureDeleteIterations: > 0 value that describes how many times the file will be overwritten before deletion ");
            writer.WriteStartElement("delete");
            writer.WriteAttributeString("secureDeleteIterations", FileView.SecureDeleteIterations.ToString());
            writer.WriteEndElement();

            writer.WriteComment(" checkOldDrives: true/false (if set will ask drives A: and B: for their info), refreshTime: time in milliseconds (1000 miliseconds = 1 second) ");
            writer.WriteStartElement("drives");
            writer.WriteAttributeString("checkOldDrives", FileView.CheckOldDrives.ToString());
            writer.WriteAttributeString("refreshTime", FileView.RefreshDrivesInterval.ToString());
            writer.WriteEndElement();

            writer.WriteComment(" handler: Windows/Proto ");
            writer.WriteStartElement("copying");
            writer.WriteAttributeString("handler", FileView.CopyHandler);
            writer.WriteEndElement();

            writer.WriteComment(" getDataRegex/trimDataRegex: regular expression for getting and trimming the data from file-ext.com ");
            writer.WriteStartElement("file-ext");
            writer.WriteAttributeString("getDataRegex", ModifiyPropertiesPrompt.GetDataRegex);
            writer.WriteAttributeString("trimDataRegex", ModifiyPropertiesPrompt.TrimDataRegex);
            writer.WriteEndElement();

            // reg. expr. replacements
            writer.WriteComment(" regex rename definitions ");
            writer.WriteStartElement("rename");
            foreach (var g in RegexRenamePrompt.groups)
            {
                writer.WriteStartElement("group");
                writer.WriteAttributeString("name", g.Key);
                foreach (var def in g.Value)
                {
                    writer.WriteStartElement("def");
                    writer.WriteAttributeString("regex", def.Key);
                    writer.WriteAttributeString("replace", def.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteComment(" color by extension definitions ");
            writer.WriteStartElement("colors");
            foreach (var c in FileView.ExtColors)
            {
                writer.WriteStartElement("def");
                // The '#' is removed here and LoadSettings adds it back, so a colour survives a
                // save and load cycle.
                writer.WriteAttributeString("color", c.GetColorAsString().Replace("#", ""));
                writer.WriteAttributeString("ext", string.Join(",", c.Extensions));
                writer.WriteEndElement();
            }
 
            // An empty collection still produces one sample def, white for jpg and png, so the
            // file shows the expected format. The next load reads it as a real colouring rule.
            if(FileView.ExtColors.Count == 0)
            {
                writer.WriteStartElement("def");
                    writer.WriteAttributeString("color", "FFFFFF");
                    writer.WriteAttributeString("ext", "jpg,png");
                    writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteComment(" shortcuts in proto context menu (ctrl+,) ");
            writer.WriteStartElement("contextMenuShortcuts");
            foreach (var key in ProtoCore.Plugins.FileManager.ProtoContextMenu.shortcuts.Keys)
            {
                writer.WriteStartElement("def");
                writer.WriteAttributeString("key", key);
                writer.WriteAttributeString("val", ProtoCore.Plugins.FileManager.ProtoContextMenu.shortcuts[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// After the base class builds the tab, the file-watcher setup is run for every new tab.
        /// The "as" cast gives null if the base returns some other tab type.
        /// </summary>
        public override Proto.Core.Tab CreateNewTab(Message m)
        {
            var result = base.CreateNewTab(m) as FileView;

            CreateFileWatcherWatcher();

            return result;
        }

        private void CreateFileWatcherWatcher()
        {
            if (fileWatcherTimer == null)
                return;
        }

        private void fileWatcherTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// The base unload runs first, and then this module's own resources are released.
        /// ShouldStop is set on drivesRefreshJob before drivesSemaphore is released.
        /// </summary>
        public override void UnloadModule()
        {
            base.UnloadModule();

            if (fileWatcherTimer != null)
            {
                fileWatcherTimer.Stop();
                fileWatcherTimer.Dispose();
                fileWatcherTimer = null;
            }

            if (FileView.drivesRefreshJob != null)
            {
                FileView.drivesRefreshJob.ShouldStop = true;
            }
            FileView.drivesSemaphore.Release();
        }

        /// <summary>
        /// Only ctrl T is registered globally, so it can open a file tab from anywhere by sending
        /// OpenMyComputer to FileManager. The other bindings are local KeyMappings. Each key string
        /// appears once, while OpenWithProgram and OpenExplorerContextMenu each have two keys. Ctrl
        /// Oemcomma is the "ctrl+," named in the saved shortcuts comment.
        /// </summary>
        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("ctrl T", "FileManager", "OpenMyComputer");

            KeyMappings.Add("ctrl Back", "GoUp");
            KeyMappings.Add("Return", "ExecuteElm");
            KeyMappings.Add("alt Return", "OpenFolderInExplorer");
            KeyMappings.Add("shift Return", "OpenFolderInNewTab");
            KeyMappings.Add("ctrl Return", "OpenWithProgram");
            KeyMappings.Add("Tab", "OpenWithProgram");
            KeyMappings.Add("ctrl C", "CopyPath");
            KeyMappings.Add("alt C", "AddPath");
            KeyMappings.Add("ctrl shift C", "CopyFilename");
            KeyMappings.Add("alt shift C", "AddFilename");
            KeyMappings.Add("ctrl alt C", "CopyFilesContent");
            KeyMappings.Add("ctrl V", "Copy");
            KeyMappings.Add("alt V", "CopyWithoutSizeCheck");
            KeyMappings.Add("ctrl X", "Move");
            KeyMappings.Add("ctrl R", "Rename");
            KeyMappings.Add("ctrl shift R", "RegexRename");
            KeyMappings.Add("ctrl N", "CreateDir");
            KeyMappings.Add("ctrl shift N", "CreateEmptyFile");
            KeyMappings.Add("alt N", "CreateMassiveFolders");
            KeyMappings.Add("ctrl alt N", "CreateMassiveFiles");
            KeyMappings.Add("Delete", "DeleteToRecycleBin");
            KeyMappings.Add("shift Delete", "DeleteForever");
            KeyMappings.Add("alt Delete", "SecureDelete");
            KeyMappings.Add("F5", "RefreshView");
            KeyMappings.Add("ctrl P", "GoToDirFromClipboard");
            KeyMappings.Add("ctrl Space", "GetElementInfo");
            KeyMappings.Add("ctrl alt Space", "ModifyElementInfo");
            KeyMappings.Add("ctrl shift T", "DuplicateTab");
            KeyMappings.Add("ctrl U", "OpenCommandLineHere");
            KeyMappings.Add("alt A", "SelectFilesOrFolders");
            KeyMappings.Add("ctrl O", "SelectFromClipboard");
            KeyMappings.Add("ctrl I", "ToggleColoring");
            KeyMappings.Add("ctrl E", "Extract");
            KeyMappings.Add("alt E", "Compress");
            KeyMappings.Add("ctrl F", "Find");
            KeyMappings.Add("ctrl shift F", "FindWithRegex");
            KeyMappings.Add("alt F", "FindInFiles");
            KeyMappings.Add("ctrl H", "ViewFile");
            KeyMappings.Add("ctrl J", "ShowThumbnails");
            KeyMappings.Add("ctrl G", "CalculateChart");
            KeyMappings.Add("ctrl shift L", "CreateLinkHere");
            KeyMappings.Add("alt L", "CreateLinkInLauncher");
            KeyMappings.Add("shift L", "CreateSymolicLink");
            KeyMappings.Add("Apps", "OpenExplorerContextMenu");
            KeyMappings.Add("ctrl OemPeriod", "OpenExplorerContextMenu");
            KeyMappings.Add("ctrl Oemcomma", "OpenProtoContextMenu");
            KeyMappings.Add("ctrl shift S", "ChangeSortingDirection");
            KeyMappings.Add("ctrl S", "ChangeSortingType");
        }

        /// <summary>
        /// Parameters[0] is the path. A null or empty path counts as existing, which OpenMyComputer
        /// relies on. If neither the path nor its parent is a directory, only a status message is
        /// shown and no tab is created. Otherwise Parameters is replaced with the new FileView, so
        /// the caller gets the tab back.
        /// </summary>
        public void OpenTabGoToLocation(Message m)
        {
            string path = m.Parameters[0] as string;
            bool dirExists = Directory.Exists(path) || String.IsNullOrEmpty(path);
            bool dirParentExists = Directory.Exists(PathOperator.GetParentDirPath(path));
            if (!dirExists && !dirParentExists)
            {
                Engine.Message = String.Format("Path '{0}' couldn't be found", path);
                return;
            }

            // The tab is added to the engine before navigation, and the message then carries it
            // back to the caller.
            var tab = new FileView();
            Engine.AddTab(tab, this);
            m.Parameters = new object[] { tab };
            if (dirExists)
            {
                tab.GoToDir(path);
            }
            else
            {
                string parent = PathOperator.GetParentDirPath(path);
                string nameofdir = PathOperator.GetName(path);
                if (nameofdir != "")
                    tab.GoToDir(parent, nameofdir, nameofdir);
                else
                    tab.GoToDir(parent);
            }
        }

        /// <summary>
        /// The incoming message is ignored. A one-slot array holding null is sent, and
        /// OpenTabGoToLocation treats that as an existing location and navigates to GoToDir(null).
        /// </summary>
        public void OpenMyComputer(Message m)
        {
            Message msg = new Message("", new object[1], null);
            OpenTabGoToLocation(msg);
        }

        /// <summary>
        /// Answers in place: Parameters[0] is the ExtColors collection when colouring is on, and
        /// null when it is off.
        /// </summary>
        public void GetFileColoring(Message m)
        {
            if (FileView.UseColoring)
                m.Parameters = new object[1] { FileView.ExtColors };
            else
                m.Parameters = new object[1];
        }

        /// <summary>
        /// The three delete actions differ only in their flags (forever, scramble): recycle bin
        /// (false, false), permanent (true, false), secure (true, true).
        /// </summary>
        public void DeleteToRecycleBin(Message m)
        {
            Delete(m, false, false);
        }

        public void DeleteForever(Message m)
        {
            Delete(m, true, false);
        }

        public void SecureDelete(Message m)
        {
            Delete(m, true, true);
        }

        /// <summary>
        /// The "as" cast assumes the registered FileManager module is a FileModule and that every
        /// opened tab is a FileView. Matches are collected before any tab closes, so OpenedTabs is
        /// not walked while tabs are being closed. The test is a plain string prefix on
        /// AbsolutePath.
        /// </summary>
        public static void CloseEveryTabThatBeginsWith(string path)
        {
            var mod = ModuleManager.GetModule("FileManager") as FileModule;
            List<Tab> tabsToClose = new List<Tab>();
            mod.OpenedTabs.ForEach(v => { if ((v as FileView).AbsolutePath.StartsWith(path)) { tabsToClose.Add(v); } });
            
            foreach (var tab in tabsToClose)
                Engine.CloseTab(tab);
        }

        /// <summary>
        /// Runs on a Job. Each path gets its own try, so one failure is reported and the loop moves
        /// on. Files and directories are counted apart. The final message and the callback report
        /// only paths whose delete call returned true, listed under their original names even when
        /// scrambled.
        /// </summary>
        private void Delete(Message m, bool forever, bool scramble)
        {
            var paths = m.Parameters as string[];
            string jobName = forever ? "Deleting" : "Deleting to bin";
            jobName = scramble ? "Secure deleting" : jobName;

            Job j = new Job(Name, jobName, "desc", new JobDelegate((job) =>
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                int deletedFiles = 0;
                int deletedDirs = 0;

                List<string> elements = new List<string>(paths);
                List<string> deleted = new List<string>();

                // Sorting and then reversing gives descending order, so a child such as "C:\A\B"
                // is handled before its parent "C:\A", because a prefix sorts ahead of its
                // extensions.
                elements.Sort();
                elements.Reverse();

                foreach (var path in elements)
                {
                    try
                    {
                        if (File.Exists(path))
                        {
                            string newPath = path;
                            // A secure delete renames the file SecureDeleteIterations times, at
                            // least once even when the setting is 0 or negative. After each
                            // rename, any open tab element showing the old path is pointed at the
                            // new one, so views keep tracking the file.
                            if (scramble)
                            {
                                for (int i = 0; i < Math.Max(FileView.SecureDeleteIterations, 1); i++)
                                {
                                    var item = (from v in OpenedTabs.OfType<FileView>()
                                               select v.elementList.FindByPath(newPath)).ToList();
                                    newPath = FileOperations.Instance.Scramble(newPath);
                                    foreach (var e in item.Where(l => l != null))
                                    {
                                        e.Path = newPath;
                                        e.Name = PathOperator.GetName(newPath);
                                    }
                                }
                            }
                            // The second argument is true for a recycle-bin delete, and the
                            // scrambled name is the one deleted.
                            if (FileOperations.Instance.Delete(newPath, !forever))
                            {
                                deletedFiles++;
                                deleted.Add(path);
                            }
                        }
                        else if(Directory.Exists(path))
                        {
                            // Tabs showing this folder or anything under it are closed before it
                            // is deleted.
                            CloseEveryTabThatBeginsWith(path);
                            // A reparse point is removed as a link only, and its target's contents
                            // are left alone. The continue skips the progress update for this
                            // entry.
                            if ((File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
                            {
                                try
                                {
                                    JunctionPoint.Delete(path);
                                    deletedDirs++;
                                }
                                catch { }
                                continue; // don't delete link's contents
                            }

                            if (scramble)
                            {
                                // The recursive file list is taken before any folder is renamed,
                                // so every listed path is still valid while the files are
                                // scrambled.
                                var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
                                foreach (var file in files)
                                {
                                    string newPath = file;
                                    for (int i = 0; i < Math.Max(FileView.SecureDeleteIterations, 1); i++)
                                    {
                                        var item = (from v in OpenedTabs.OfType<FileView>()
                                                   select v.elementList.FindByPath(newPath)).ToList();
                                        newPath = FileOperations.Instance.Scramble(newPath);
                                        foreach (var e in item.Where(l => l != null))
                                        {
                                            e.Path = newPath;
                                            e.Name = PathOperator.GetName(newPath);
                                        }
                                    }
                                }

                                var dirs = new List<string>(Directory.GetDirectories(path, "*", SearchOption.AllDirectories));
                                // Longest path first, so deeper folders are renamed before their
                                // parents. Example: "C:\A\B\C" is handled before "C:\A\B", and the
                                // listed child path is still correct when its turn comes.
                                dirs.Sort((string s1, string s2) => { return s1.Length > s2.Length ? -1 : (s1.Length < s2.Length ? 1 : 0); });
                                foreach (var dir in dirs)
                                {
                                    var item = from v in OpenedTabs.OfType<FileView>()
                                               select v.elementList.FindByPath(dir);
                                    var newPath = FileOperations.Instance.Scramble(dir);
                                    foreach (var e in item.Where(l => l != null))
                                    {
                                        e.Path = newPath;
                                        e.Name = PathOperator.GetName(newPath);
                                    }
                                }
                            }
                            // The top folder is scrambled last of all, and the name it ends up
                            // with is the one passed to Delete.
                            string newPath2 = path;
                            if (scramble)
                            {
                                var item = from v in OpenedTabs.OfType<FileView>()
                                           select v.elementList.FindByPath(path);
                                newPath2 = FileOperations.Instance.Scramble(path);
                                foreach (var e in item.Where(l => l != null))
                                {
                                    e.Path = newPath2;
                                    e.Name = PathOperator.GetName(newPath2);
                                }
                            }
                            if (FileOperations.Instance.Delete(newPath2, !forever))
                            {
                                var removedFromView = from v in OpenedTabs.OfType<FileView>()
                                                      select v.elementList.Remove(v.elementList.FindByPath(newPath2));
                                deleted.Add(path);
                                deletedDirs++;
                            }
                        }

                        // Progress is the number deleted over the number requested. Example: 3 of
                        // 4 gives (3/4)*100 = 75. Skipped or failed entries add nothing, so the
                        // job may finish below 100.
                        job.Name = String.Format("{0} {1}/{2}", jobName, (deletedFiles + deletedDirs), elements.Count);
                        job.Progress = (uint)(((float)(deletedFiles + deletedDirs) / (float)elements.Count) * 100);
                    }
                    catch (Exception ex)
                    {
                        Engine.Message = String.Format("Can't delete '{0}': {1}", PathOperator.GetName(path), ex.Message);
                    }
                }

                // Placeholders are {0} files, {1} dirs and {2} skipped, and each part is blanked
                // when its count is zero. Example: 2 files, 0 dirs, 1 skipped on a permanent
                // delete gives "2 files, deleted, skipped 1 element", followed by the free space
                // and the elapsed time.
                string filesString = "{0} files, ";
                string dirsString = "{1} dirs ";
                if (deletedFiles == 1)
                    filesString = "{0} file ";
                else if (deletedFiles == 0)
                    filesString = "";
                if (deletedDirs == 1)
                    dirsString = "{1} dir ";
                else if (deletedDirs == 0)
                    dirsString = "";
                int skipped = elements.Count - deletedFiles - deletedDirs;
                string skippedString = ", skipped {2} elements";
                if (skipped == 0)
                    skippedString = "";
                else if (skipped == 1)
                    skippedString = ", skipped {2} element";
                string freeString = "";
                try
                {
                    // Try to get free space info
                    DriveInfo drive = new DriveInfo(elements[0][0].ToString());
                    freeString = String.Format(", {0} free on {1}:", Utils.SizeToString(drive.AvailableFreeSpace), elements[0][0]);
                }
                catch { }
                string description = forever ? "deleted" : "deleted to bin";
                description = scramble ? String.Format("securley deleted x{0}", FileView.SecureDeleteIterations) : description;
                sw.Stop();
                Engine.Message = String.Format(filesString + dirsString + description + skippedString + freeString + " " + sw.ToLongElapsedString(), deletedFiles, deletedDirs, skipped);
                // The callback gets a fresh message with the same name and callback, whose
                // Parameters are the original paths that were deleted.
                var msg = new Message(m.Name, deleted.ToArray(), m.OnFinishedCallback);
                if (m.OnFinishedCallback != null)
                    m.OnFinishedCallback(msg);
            }
            ));

            JobManager.StartNewJob(j, QueueIDIfEnabled);
        }


        /// <summary>
        /// Parameters is filled only when the focused tab belongs to this module; otherwise the
        /// message comes back unchanged.
        /// </summary>
        public void GetHighlightedElementInActiveTab(Message m)
        {
            if (OpenedTabs.Contains(Engine.FocusedTab))
            {
                FileView tab = Engine.FocusedTab as FileView;
                m.Parameters = new object[1];
                m.Parameters[0] = tab.elementList.HighlightedElement;
            }
        }

        /// <summary>
        /// Opens one rename prompt per path on the focused tab. Drives are prompted for a new
        /// volume label, and other elements for a new name. The original message travels with the
        /// prompt and is answered later by RenameElement.
        /// </summary>
        public void Rename(Message m)
        {
            string[] paths = m.Parameters as string[];
            foreach (var path in paths)
            {
                var element = new DriveElement(path);
                if (element.Type != ElementType.Drive)
                {
                    string elementtypestring = "file";
                    if (element.Type == ElementType.Directory)
                        elementtypestring = "dir";

                    var prompt = new FileRenamePrompt(Engine.FocusedTab, String.Format("Please provide new {0} name: ", elementtypestring),
                        PathOperator.GetName(element.Path), RenameElement, element.Path, m);
                    prompt.TextInBackground = "rename";
                }
                else
                {
                    DriveInfo drive = new DriveInfo(element.Path);
                    var prompt = new FileRenamePrompt(Engine.FocusedTab, "Please provide new drive label: ", drive.VolumeLabel, RenameElement, element.Path, m);
                    prompt.TextInBackground = "rename";
                }
            }
        }

        /// <summary>
        /// Called when a rename prompt completes. The new path is the parent path plus the typed
        /// name, with a separator added for directories. Tabs under the old path are closed first.
        /// The finally block always fills Parameters with [success, info, newPath] and runs the
        /// callback, even when an exception was caught and its text became info.
        /// </summary>
        private void RenameElement(IPrompt prompt)
        {
            FileRenamePrompt fprompt = prompt as FileRenamePrompt;
            var original = new DriveElement(fprompt.OriginalPath);
            var parent = PathOperator.GetParentDirPath(fprompt.OriginalPath);
            string newPath = parent + fprompt.Value;
            string info = "";
            CloseEveryTabThatBeginsWith(fprompt.OriginalPath);

            if (original.Type == ElementType.Directory)
                newPath += Path.DirectorySeparatorChar;

            bool success = false;
            try
            {
                if (original.Type == ElementType.Drive)
                {
                    bool wasCopy;
                    string key;
                    // For a drive, only the typed label is passed, not a built path.
                    success = FileOperations.Instance.Rename(original.Path, fprompt.Value, false, out wasCopy, out key);
                    if (success)
                        info = "Drive successfully renamed";
                    else
                        info = "Can't rename drive";
                }
                else
                {
                    bool wasCopyMoveOperation;
                    string key;
                    success = FileOperations.Instance.Rename(original.Path, newPath, true, out wasCopyMoveOperation, out key);
                    if (success)
                    {
                        // When the rename was done by copy or move, the message reports a
                        // conversion and gives both lowercased extensions. Example: "photo.PNG"
                        // renamed to "photo.jpg" keeps the same name without extension, so it
                        // reads "Successfully converted" and not "renamed and converted".
                        if (!wasCopyMoveOperation)
                        {
                            info = "Successfully renamed";
                        }
                        else
                        {
                            string ext1 = PathOperator.GetExtension(fprompt.OriginalPath).ToLower();
                            string ext2 = PathOperator.GetExtension(newPath).ToLower();
                            bool nameNotChanged = PathOperator.GetNameWithoutExtension(fprompt.OriginalPath) == PathOperator.GetNameWithoutExtension(newPath);
                            if (nameNotChanged)
                            {
                                info = String.Format("Successfully converted ({0} -> {1})", ext1, ext2);
                            }
                            else
                            {
                                info = String.Format("Successfully renamed and converted ({0} -> {1})", ext1, ext2);
                            }
                        }
                    }
                    else
                    {
                        string typestr = original.Type == ElementType.Directory ? "dir" : "file";
                        info = String.Format("Renaming failed (check if {0} is in use)", typestr);
                    }
                }
            }
            catch (Exception ex)
            {
                info = ex.Message;
            }
            finally
            {
                fprompt.ModuleMessage.Parameters = new object[3];
                fprompt.ModuleMessage.Parameters[0] = success;
                fprompt.ModuleMessage.Parameters[1] = info;
                fprompt.ModuleMessage.Parameters[2] = newPath;
                if (fprompt.ModuleMessage.OnFinishedCallback != null)
                    fprompt.ModuleMessage.OnFinishedCallback(fprompt.ModuleMessage);
            }
        }

        /// <summary>
        /// The base undo runs first. Then the most recent closed location is removed and reopened
        /// in a new tab. If neither that path nor its parent still exists, the entry is gone and
        /// only the not-found message appears.
        /// </summary>
        public override void Undo(Tab forTab)
        {
            base.Undo(forTab);

            if (ClosedTabs.Count > 0)
            {
                string location = ClosedTabs[ClosedTabs.Count - 1];
                ClosedTabs.RemoveAt(ClosedTabs.Count - 1);
                OpenTabGoToLocation(new Message("", new object[1] { location }, null));
            }
        }

        /// <summary>
        /// All paths go to a single viewer. Any failure is logged and also shown as a status
        /// message.
        /// </summary>
        public void ViewFile(Message m)
        {
            string[] paths = m.Parameters as string[];
            try
            {
                ViewFile v = Proto.Plugins.FileManager.ViewFile.Create(paths);
                v.Show();
            }
            catch (Exception e)
            {
                Engine.Log(e, true);
                Engine.Message = String.Format("Couldn't open file: {0}", e.Message);
            }
        }

        /// <summary>
        /// Each file is started in its own Job through the shell, with its folder as the working
        /// directory. The first directory is opened in the focused tab, and later ones each get a
        /// new tab through OpenTabGoToLocation.
        /// </summary>
        public void Execute(Message m)
        {
            string[] paths = m.Parameters as string[];
            string firstDir = null;
            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    Job j = new Job(Name, "Execute", "", false, new JobDelegate(job =>
                   {
                       try
                       {
                           // The window is hidden before the start and made visible again only on
                           // failure. A Win32Exception from the shell start produces the "No
                           // action definded" message.
                           GuiManager.IsProtoVisible = false;
                           ProcessStartInfo procInfo = new ProcessStartInfo(path);
                           procInfo.WorkingDirectory = PathOperator.GetParentDirPath(path);
                           procInfo.UseShellExecute = true;
                           procInfo.LoadUserProfile = true;
                           Shell32.ShellExecute.Start(procInfo);
                       }
                       catch (Win32Exception)
                       {
                           GuiManager.IsProtoVisible = true;
                           Engine.Message = "No action definded for this type of file";
                       }
                       catch (Exception e)
                       {
                           GuiManager.IsProtoVisible = true;
                           Engine.Message = String.Format("Error while executing file: {0}", e.Message);
                       }
                   }));

                    JobManager.StartNewJob(j);
                }
                else if (Directory.Exists(path))
                {
                    if (firstDir != null)
                        Engine.SendMessageToModule("FileManager", "OpenTabGoToLocation", path);
                    else
                        firstDir = path; // Save first dir to open in current tab
                }
            }

            // The first directory is opened only when the focused tab is a FileView; otherwise it
            // is not opened anywhere.
            if (firstDir != null && Engine.FocusedTab is FileView)
                (Engine.FocusedTab as FileView).GoToDir(firstDir);
        }

        /// <summary>
        /// Null or empty input returns at once. A single path is named in the message, and several
        /// paths are shown as "*". Sizes and counts are added up from DriveElement for each path on
        /// a Job queued through QueueIDIfEnabled.
        /// </summary>
        public void GetElementInfo(Message m)
        {
            var paths = m.Parameters as string[];
            if (paths == null || paths.Length == 0)
                return;

            Job j = new Job(Name, "Calculating size", "Calculating size for directory", new JobDelegate(job =>
            {
                long size = 0;
                long filesCount = 0;
                long foldersCount = 0;

                string elementName = paths.Length == 1 ? PathOperator.GetName(paths[0]) : "*";
                string imageSize = "";
                // Image dimensions are added only for a single file whose lowercased extension is
                // in ProtoImage.ImageFormats. If the image fails to load, the dimensions are left
                // out.
                if (paths.Length == 1 && File.Exists(paths[0]))
                {
                    string ext = PathOperator.GetExtension(paths[0]).ToLower();
                    if (ProtoImage.ImageFormats.ToList().Contains(ext))
                    {
                        try
                        {
                            using (Image image = ProtoImage.LoadFromFile(paths[0]))
                            {
                                imageSize = String.Format(", image size: {0}×{1}", image.Width, image.Height);
                            }
                        }
                        catch { }
                    }
                }

                int progressMax = paths.Length;
                int progress = 0;
                foreach (var p in paths)
                {
                    DriveElement element = new DriveElement(p);
                    size += element.Size;
                    filesCount += element.FileCount;
                    foldersCount += element.FolderCount;
                    progress++;
                    job.Progress = (uint)(((double)progress / (double)progressMax) * 100);
                }
                job.Progress = 100;

                // Placeholders are {0} name, {1} files, {2} dirs and {3} size, with a count part
                // blanked when it is zero. Example: one folder holding 1 file and no subfolders
                // gives "'Docs'   1 file, size: ..." with the size text from Utils.SizeToString.
                string filesString = "{1} files, ";
                string foldersString = "{2} dirs, ";
                if (filesCount == 1)
                    filesString = "{1} file, ";
                else if (filesCount == 0)
                    filesString = "";

                if (foldersCount == 1)
                    foldersString = "{2} dir, ";
                else if (foldersCount == 0)
                    foldersString = "";

                string desc = "'{0}'   " + filesString + foldersString 
                                + "size: {3}" + imageSize;
                Engine.Message = String.Format(desc, new object[] { elementName, filesCount, foldersCount, Utils.SizeToString(size) });
            }));

            JobManager.StartNewJob(j, QueueIDIfEnabled);
        }

        /// <summary>
        /// Replaces the clipboard text with the bare names, one per line, and reports how many
        /// items were copied.
        /// </summary>
        public virtual void CopyFilenameToClipboard(Message m)
        {
            var paths = m.Parameters as string[];
            if (paths.Length > 0)
            {
                string[] filenames = paths.Select<string, string>(l => (PathOperator.GetName(l))).ToArray<string>();
                string allPaths = String.Join(Environment.NewLine, filenames);
                Engine.OS.ClipboardSetText(allPaths);
                if (paths.Length == 1)
                    Engine.Message = "1 item name copied to Clipboard";
                else
                    Engine.Message = paths.Length + " items name copied to Clipboard";
            }
        }

        /// <summary>
        /// Reads the clipboard's current list, appends the new names after it, and writes
        /// everything back as newline-separated text. The count in the message covers only the
        /// added names.
        /// </summary>
        public void AddFilenameToClipboard(Message m)
        {
            var paths = m.Parameters as string[];
            if (paths.Length > 0)
            {
                List<string> filenames = Utils.GetFileListFromClipboard().ToList();
                filenames.AddRange(paths.Select<string, string>(l => (PathOperator.GetName(l))));
                Engine.OS.ClipboardSetText(String.Join(Environment.NewLine, filenames.ToArray()));
                if (paths.Length == 1)
                    Engine.Message = "1 item name added to Clipboard";
                else
                    Engine.Message = paths.Length + " items name added to Clipboard";
            }
        }

        /// <summary>
        /// Like AddFilenameToClipboard, but it appends full paths instead of bare names.
        /// </summary>
        public void AddPathToClipboard(Message m)
        {
            var paths = m.Parameters as string[];
            if (paths.Length > 0)
            {
                List<string> filenames = Utils.GetFileListFromClipboard().ToList();
                filenames.AddRange(paths);
                Engine.OS.ClipboardSetText(String.Join(Environment.NewLine, filenames.ToArray()));
                if (paths.Length == 1)
                    Engine.Message = "1 item path added to clipboard";
                else
                    Engine.Message = paths.Length + " items path added to clipboard";
            }
        }

        /// <summary>
        /// Replaces the clipboard text with the full paths, one per line.
        /// </summary>
        public void CopyPathToClipboard(Message m)
        {
            var paths = m.Parameters as string[];
            if (paths.Length > 0)
            {
                string allPaths = String.Join(Environment.NewLine, paths);
                Engine.OS.ClipboardSetText(allPaths);
                if (paths.Length == 1)
                    Engine.Message = "1 item path copied to clipboard";
                else
                    Engine.Message = paths.Length + " items path copied to clipboard";
            }
        }
    }
}
