/*
 * Keeps the application's tab list and focus, routes key presses and text messages to modules, and
 * saves the open tabs to session.xml and restores them at the next start. Initialize has to run
 * once with the main window before anything else. It loads the modules, reads the command-line
 * arguments, restores the session, and then starts a settings folder watcher and a five-second
 * save timer. The tab list is shared with the timer and worker threads, so changes to it lock the
 * list itself. FocusedTabIndex wraps around at both ends, and a history of up to ten recently
 * focused tabs picks the tab to return to when one is closed. SaveEverythingKillThreads stops the
 * timer and the watcher before the final save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using Proto.Core.OS;
using Proto.Core.Sys;
using Proto.Core.Utilities;

namespace Proto.Core {
    public static class Engine {
        public static IOsWrapper OS { get; set; }
        /// <summary>
        /// The assembly version as text; CheckForNewerVersion parses it back into a Version to
        /// compare it with the published one.
        /// </summary>
        public static string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        public static string AppDir { get { return appDir; } }
        /// <summary>
        /// Built by plain concatenation, so it relies on appDir ending in a separator, as every
        /// other path built from AppDir here does.
        /// </summary>
        public static string SettingsDir { get { return appDir + "Settings" + Path.DirectorySeparatorChar; } }

        #region private stuff
        /// <summary>
        /// Holds only the keys "session", "notray", "startDir" and "hidden", as filled in by
        /// ParseParameters; it stays null until Initialize runs.
        /// </summary>
        private static Dictionary<string, string> programParameters;
        /// <summary>
        /// Holds recently focused tabs with the newest last; every place that adds to it trims it
        /// back to ten entries, and CloseTab reads its last entry.
        /// </summary>
        private static List<Tab> history;

        private static List<Tab> tabList;
        /// <summary>
        /// Maps a key's string form to a pair of module name and action name, which ProcessKey
        /// sends as a message.
        /// </summary>
        private static Dictionary<String, String[]> globalKeyMapping;
        /// <summary>
        /// Changed only through the FocusedTabIndex setter, which wraps it; CloseTab reads the
        /// field directly.
        /// </summary>
        private static int focusedTabIndex;
        /// <summary>
        /// Volatile, so threads that read it without a lock see the latest value written.
        /// </summary>
        private static volatile string message;

        private static string appDir;

        private static XmlDocument updateInfo;
        private static System.Media.SoundPlayer errorSound;

        private static List<Form> protoForms;

        private static FileSystemWatcher settingsWatcher;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so timer_Elapsed runs off
        /// the UI thread.
        /// </summary>
        private static System.Timers.Timer settingsSaveTimer;
        #endregion

        #region Properties

        /// <summary>
        /// Returns null rather than throwing when the list is missing or empty, or when the index
        /// is out of range.
        /// </summary>
        public static Tab FocusedTab
        {
            get {
                if (tabList == null || FocusedTabIndex >= tabList.Count || FocusedTabIndex < 0)
                    return null;

                return tabList[FocusedTabIndex];
            }
        }

        /// <summary>
        /// The setter wraps: -1 becomes the last tab and Count becomes 0. For example, with three
        /// tabs, setting 3 stores 0 and setting -1 stores 2.
        /// </summary>
        private static int FocusedTabIndex
        {
            get {
                return focusedTabIndex;
            }
            set {
                // Setting the current value returns here, before any tab receives a focus
                // notification.
                if (value == focusedTabIndex)
                    return;

                // The old tab is told it has lost focus before the index moves, and the new tab is
                // told after.
                if (FocusedTab != null)
                    FocusedTab.FocusChanged(false);

                // With an empty list, 0 stays 0 and -1 becomes Count - 1, which is -1.
                lock (tabList) {
                    if (value < 0)
                        focusedTabIndex = tabList.Count - 1;
                    else if (value >= tabList.Count)
                        focusedTabIndex = 0;
                    else
                        focusedTabIndex = value;
                }

                if (FocusedTab != null)
                    FocusedTab.FocusChanged(true);
            }
        }

        /// <summary>
        /// Setting the same text again only flashes the layout; new text is also sent to the
        /// ProtoLog module's RegisterMessage before it is stored.
        /// </summary>
        public static string Message
        {
            get {
                return message;
            }
            set {
                if (message == value)
                    GuiManager.Layout.FlashMessage();
                else
                    SendMessageToModule("ProtoLog", "RegisterMessage", value);

                message = value;
            }
        }

        public static string TabMessage
        {
            get {
                return FocusedTab.Message;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; the engine's own changes to it happen under
        /// lock(tabList).
        /// </summary>
        public static List<Tab> Tabs
        {
            get {
                return tabList;
            }
        }

        public static int SelectedTabIndex
        {
            get {
                return FocusedTabIndex;
            }
        }

        public static List<Form> ProtoForms {
            get {
                return protoForms;
            }
        }

        /// <summary>
        /// A new dictionary, so callers can add or remove entries without touching the engine's
        /// mapping; the string arrays inside are still the same instances.
        /// </summary>
        public static Dictionary<String, String[]> KeyMappings
        {
            get {
                return new Dictionary<String, String[]>(globalKeyMapping);
            }
        }
        #endregion

        /// <summary>
        /// Keeps the timer's session and settings saves from overlapping, because System.Timers can
        /// raise Elapsed again while an earlier call is still running.
        /// </summary>
        private static object settingsLock = new object();
        /// <summary>
        /// Taken by every SaveSession call, whether it comes from the timer or from shutdown.
        /// </summary>
        private static readonly object sessionLock = new object();

        static Engine() {
            message = "";
            // The setter returns at its equality check because the field already holds 0, so the
            // still-null tabList is never locked.
            FocusedTabIndex = 0;

            globalKeyMapping = new Dictionary<String, String[]>();
            tabList = new List<Tab>();

            // The directory that holds the executable; Settings, Plugins, session.xml and
            // proto.log are all placed under it.
            appDir = PathOperator.GetParentDirPath(System.Windows.Forms.Application.ExecutablePath);

            protoForms = new List<Form>();

            history = new List<Tab>();
            errorSound = new System.Media.SoundPlayer(Proto.Properties.Resources.JobFailed);
        }

        /// <summary>
        /// The main window stays hidden while the modules load. The arguments must be parsed before
        /// LoadSession, which reads "startDir" and "session".
        /// </summary>
        public static void Initialize(String[] parameters, MainForm mainWindow) {
            mainWindow.Visible = false;
            GuiManager.MainWindow = mainWindow;

            ModuleManager.RefreshAvailableModules(AppDir + "Plugins" + Path.DirectorySeparatorChar);
            // The core module is initialized first, then each available module in the order
            // ModuleManager returns them.
            ModuleManager.InitializeModule("Proto");
            foreach (Module module in ModuleManager.GetAvailableModules())
                ModuleManager.InitializeModule(module.Name);

            programParameters = ParseParameters(parameters);
            LoadSession();
            InitWindowRelatedStuff();

            // Started after the session is loaded, so the first timer save writes the restored
            // tabs rather than an empty list.
            SetupSettingsWatcherAndSaver();

            // look for updates
            if (ProtoModule.CheckForNewVersionAtStartup)
                CheckForNewerVersion();

            // Without -hidden the window is shown only here, after loading, so the user never sees
            // a half-built window.
            if (!programParameters.ContainsKey("hidden"))
                GuiManager.IsProtoVisible = true;

            MinimizeMemUsage();
        }

        private static void InitWindowRelatedStuff() {
            if (programParameters.ContainsKey("notray"))
                GuiManager.MainWindow.notifyIcon1.Visible = false;

            if (programParameters.ContainsKey("hidden"))
                GuiManager.IsProtoVisible = false;
        }

        /// <summary>
        /// Assigning the maximum working set, even to its current value, makes Windows set the
        /// process working set limits, which trims pages the process is not using. Any failure is
        /// ignored.
        /// </summary>
        private static void MinimizeMemUsage() {
            try {
                Process proc = Process.GetCurrentProcess();
                proc.MaxWorkingSet = proc.MaxWorkingSet;
                proc.Dispose();
            } catch { }
        }

        /// <summary>
        /// The arguments are reversed onto a stack so that Pop returns them in their original
        /// order. Flag names are compared in lower case, but the values after -session and
        /// -startdir keep their case. For example, {"-Session", "s.xml", "-hidden"} gives
        /// session=s.xml and hidden=true when s.xml exists. Unknown arguments are skipped without a
        /// message, and a repeated flag overwrites the earlier value.
        /// </summary>
        private static Dictionary<string, string> ParseParameters(String[] parameters) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            Stack<string> pending = new Stack<string>(parameters.Reverse<string>());

            while (pending.Count > 0) {
                string now = pending.Pop().ToLower();

                if (now == "-session") {
                    // A flag given as the last argument, with no value after it, only shows a
                    // message box and adds no entry.
                    if (pending.Count == 0)
                        MessageBox.Show("has to have the second param");
                    else {
                        string file = pending.Pop();

                        if (!File.Exists(file))
                            MessageBox.Show("-session / can't find file: " + file);
                        else
                            result["session"] = file;
                    }
                } else if (now == "-notray") {
                    result["notray"] = "true";
                } else if (now == "-startdir") {
                    if (pending.Count == 0)
                        MessageBox.Show("has to have the second param");
                    else {
                        string dir = pending.Pop();

                        if (!Directory.Exists(dir))
                            MessageBox.Show("-startDir / can't find directory: " + dir);
                        else
                            result["startDir"] = dir;
                    }
                } else if (now == "-hidden") {
                    result["hidden"] = "true";
                }
            }

            return result;
        }

        /// <summary>
        /// Each line has the form module;action;parameter. Lines with fewer than three parts are
        /// skipped, and parts after the third are dropped, so "a;b;c;d" sends "c" as the only
        /// parameter.
        /// </summary>
        public static void ProcessScript(String pathToScriptFile) {
            String[] lines = File.ReadAllLines(pathToScriptFile);

            foreach (String line in lines) {
                String[] parts = line.Split(new[] { ';' });
                if (parts.Length < 3)
                    continue;
                SendMessageToModule(parts[0], parts[1], parts[2]);
            }
        }

        public static void CheckForNewerVersion() {
            // The check runs as a Job, so the download happens on a JobManager worker and not on
            // the caller's thread.
            Job job = new Job("Proto", "Checking for update...", "", (j) => CheckForNewerVersion(j));
            JobManager.StartNewJob(job);
        }

        /// <summary>
        /// Saves the session first, then every loaded module that has flagged its settings as
        /// needing a save.
        /// </summary>
        private static void timer_Elapsed(object sender, ElapsedEventArgs e) {
            lock (settingsLock) {
                SaveSession();

                foreach (var module in ModuleManager.GetLoadedModules()) {
                    if (module.SettingsNeedSaving)
                        module.SaveSettings();
                }
            }
        }

        /// <summary>
        /// The folder is created if it is missing, and only .xml files are watched; Created shares
        /// the Changed handler. A failure in either try block is ignored, so startup continues
        /// without watching or without autosave.
        /// </summary>
        private static void SetupSettingsWatcherAndSaver() {
            DirectoryInfo settingsDir = new DirectoryInfo(AppDir + @"Settings");

            try {
                settingsDir.Create();
                settingsWatcher = new FileSystemWatcher(settingsDir.FullName, "*.xml");
                settingsWatcher.Changed += settingsWatcher_Changed;
                settingsWatcher.Created += settingsWatcher_Changed;
                settingsWatcher.Deleted += settingsWatcher_Deleted;
                settingsWatcher.Renamed += settingsWatcher_Renamed;
                settingsWatcher.EnableRaisingEvents = true;
            } catch { }

            try {
                settingsSaveTimer = new System.Timers.Timer();
                settingsSaveTimer.Interval = TimeSpan.FromSeconds(5).TotalMilliseconds;
                settingsSaveTimer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                settingsSaveTimer.Start();
            } catch { }
        }

        /// <summary>
        /// When a module's settings file is deleted while the module is not saving, the module is
        /// flagged, so the next timer tick writes the file again.
        /// </summary>
        private static void settingsWatcher_Deleted(object sender, FileSystemEventArgs e) {
            String ext = PathOperator.GetExtension(e.Name);
            if (ext.ToLower() == "xml") {
                String name = PathOperator.GetNameWithoutExtension(e.Name);

                Module module = ModuleManager.GetModule(name);

                if (module != null && !module.SettingsAreBeingSaved)
                    module.SettingsNeedSaving = true;
            }
        }

        private static void settingsWatcher_Changed(object sender, FileSystemEventArgs e) {
            String ext = PathOperator.GetExtension(e.Name);
            if (ext.ToLower() == "xml") {
                String name = PathOperator.GetNameWithoutExtension(e.Name);

                Module module = ModuleManager.GetModule(name);

                // Comparing the file's write time with SavedWriteTime skips events caused by the
                // module's own writes; only an outside edit triggers a reload.
                if (module != null && module.HasSettings && !module.SettingsAreBeingSaved && File.GetLastWriteTimeUtc(e.FullPath) != module.SavedWriteTime) {
                    ModuleManager.ReloadSettings(name);
                }
            }
        }

        private static void settingsWatcher_Renamed(object sender, RenamedEventArgs e) {
            String ext = PathOperator.GetExtension(e.Name);
            if (ext.ToLower() == "xml") {
                // This handler lowercases the name before the lookup and, unlike Changed, does not
                // check the write time.
                String name = PathOperator.GetNameWithoutExtension(e.Name).ToLower();

                Module module = ModuleManager.GetModule(name);

                if (module != null && module.HasSettings && !module.SettingsAreBeingSaved)
                    ModuleManager.ReloadSettings(name);
            }
        }

        /// <summary>
        /// The changelog's root element carries a "current" version attribute. Comparing Version
        /// objects works field by field, so 1.2.10 counts as newer than 1.2.9, which a plain string
        /// comparison would get wrong. Any failure here is swallowed, whether it is a network
        /// error, bad XML or a missing attribute, and no form is shown.
        /// </summary>
        public static void CheckForNewerVersion(Job j) {
            try {
                String siteUri = "http://updates.example/proto/changelog.xml";
                String xmlString = ProtoWebRequest.Get(siteUri);

                updateInfo = new XmlDocument();
                // With no resolver, external entities and DTDs named in the downloaded XML are not
                // fetched.
                updateInfo.XmlResolver = null;
                updateInfo.LoadXml(xmlString);

                String newestVersion = updateInfo.DocumentElement.Attributes["current"].Value;
                Version newestVersionHelper = new Version(newestVersion);
                Version currentVersion = new Version(Version);

                if (currentVersion < newestVersionHelper) {
                    List<String> newFeatures = new List<string>();
                    List<String> fixes = new List<string>();
                    List<String> changes = new List<string>();

                    // Only the first "version" element is read; its child elements other than new,
                    // fix and change are ignored.
                    foreach (XmlNode node in updateInfo.DocumentElement["version"].ChildNodes) {
                        switch (node.Name.ToLower()) {
                            case "new":
                                newFeatures.Add(node.InnerText);
                                break;
                            case "fix":
                                fixes.Add(node.InnerText);
                                break;
                            case "change":
                                changes.Add(node.InnerText);
                                break;
                        }
                    }

                    newFeatures.Sort();
                    fixes.Sort();
                    changes.Sort();

                    // Hiding on lost focus is turned off while the update form opens, so the main
                    // window does not hide when the form takes focus.
                    bool backup = ProtoModule.HideOnLostFocus;
                    ProtoModule.HideOnLostFocus = false;

                    Action action = () =>
                    {
                        ProtoCore.Core.NewUpdateForm upformForm = new ProtoCore.Core.NewUpdateForm(newestVersion, newFeatures.ToArray(), fixes.ToArray(), changes.ToArray());
                        upformForm.Show(GuiManager.MainWindow);
                    };

                    // Invoke runs the form creation on the UI thread and waits for it. Show does
                    // not block, so the flag is restored as soon as the form appears.
                    GuiManager.MainWindow.Invoke(action);

                    ProtoModule.HideOnLostFocus = backup;
                }
            } catch { }
        }

        public static void GoToWebsite(Object sender, EventArgs e) {
            Shell32.ShellExecute.Start(new ProcessStartInfo("http://updates.example/proto/downloads.aspx"));
        }

        /// <summary>
        /// The timer and watcher are stopped first, so that no autosave or settings reload can run
        /// alongside the final save. Every tab gets BeforeClose before the session is written. A
        /// failure in one tab or one module unload does not stop the others.
        /// </summary>
        public static void SaveEverythingKillThreads() {
            if (settingsSaveTimer != null && settingsSaveTimer.Enabled)
                settingsSaveTimer.Stop();

            if (settingsWatcher != null && settingsWatcher.EnableRaisingEvents)
                settingsWatcher.EnableRaisingEvents = false;

            try {
                foreach (Tab t in tabList) {
                    try {
                        t.BeforeClose();
                    } catch { }
                }

                SaveSession();
            } catch { }

            foreach (Module m in ModuleManager.GetLoadedModules())
                try { m.UnloadModule(); } catch { }

            JobManager.KillAllThreads();
        }

        /// <summary>
        /// The first registration of a key wins; later registrations of the same key are ignored.
        /// </summary>
        public static void RegisterGlobalKey(string key, string module, string action) {
            if (!globalKeyMapping.ContainsKey(key)) {
                String[] keyDescription = new String[2] { module, action };

                globalKeyMapping.Add(key, keyDescription);
            }
        }

        /// <summary>
        /// Parses the text through ProtoKey and discards the returned id.
        /// </summary>
        public static void RegisterSystemKey(string key, Action onKeyPressed) {
            ProtoKey newKey = new ProtoKey(key);
            RegisterSystemKey(newKey.Key, onKeyPressed);
        }

        /// <summary>
        /// The returned id is what UnRegisterSystemKey expects.
        /// </summary>
        public static int RegisterSystemKey(Keys key, Action onKeyPressed) {
            return GlobalHotkeyManager.AddHotkey(GuiManager.MainWindow, key, onKeyPressed);
        }

        public static void UnRegisterSystemKey(int keyID) {
            GlobalHotkeyManager.UnregisterHotKey(keyID);
        }

        private static void SettingFileWatcher_Changed(object sender, FileSystemEventArgs e) {
            // Reloads the module named after the file without checking anything first.
            ModuleManager.ReloadSettings(System.IO.Path.GetFileNameWithoutExtension(e.Name));
        }

        /// <summary>
        /// Returns false both when no module has that name and when the module's ProcessMessage
        /// returns false.
        /// </summary>
        public static Boolean SendMessageToModule(String moduleName, Message msg) {
            Module mod = ModuleManager.GetModule(moduleName);
            return (mod != null && mod.ProcessMessage(msg));
        }

        public static Boolean SendMessageToModule(String moduleName, String msg) {
            return SendMessageToModule(moduleName, new Message(msg));
        }

        public static Boolean SendMessageToModule(String moduleName, String msg, Object[] param) {
            Message message = new Message(msg, param);
            return SendMessageToModule(moduleName, message);
        }

        public static Boolean SendMessageToModule(String moduleName, String msg, Object param) {
            return SendMessageToModule(moduleName, msg, new object[] { param });
        }
        public static Boolean SendMessageToModule(String moduleName, String msg, Object param, Action<Message> callback) {
            Message message = new Message(msg, new object[] { param }, callback);
            return SendMessageToModule(moduleName, message);
        }

        public static Boolean SendMessageToModule(String moduleName, String msg, Object[] param, Action<Message> callback) {
            Message message = new Message(msg, param, callback);

            return SendMessageToModule(moduleName, message);
        }

        /// <summary>
        /// A global mapping takes priority over the focused tab and is sent with null parameters. A
        /// mapped action that throws is logged and counts as not handled. The window is refreshed
        /// only for handled keys. An Escape that nothing handled hides the window and is reported
        /// as handled, without a refresh.
        /// </summary>
        public static Boolean ProcessKey(ProtoKey key) {
            string k = key.ToString();
            bool IsHandled = false;

            if (globalKeyMapping.ContainsKey(k)) {
                String[] action = globalKeyMapping[k];
                String moduleName = action[0];
                String actionName = action[1];
                Object[] parameter = null;

                try {
                    Message message = new Message(actionName, parameter);
                    IsHandled = SendMessageToModule(moduleName, message);
                } catch (Exception ex) {
                    Log(ex, true);
                }
            } else {
                IsHandled = FocusedTab.ProcessKey(key);
            }

            if (IsHandled)
                GuiManager.RefreshMainWindow();

            if (!IsHandled && key.Key == Keys.Escape) {
                IsHandled = true;
                GuiManager.IsProtoVisible = false;
            }

            return IsHandled;
        }

        public static void SaveSession() {
            // a save asked for while the timer's runs waits for it, then writes the tabs as they are now
            System.Threading.Monitor.Enter(sessionLock);
            XmlTextWriter sessionWriter = null;

            try {
                sessionWriter = new XmlTextWriter(AppDir + "session.xml", Encoding.UTF8);
                sessionWriter.Formatting = Formatting.Indented;
                sessionWriter.WriteStartDocument();
                sessionWriter.WriteStartElement("session");
                lock (tabList) {
                    // a copy: prompts swap themselves in and out of the list from the UI thread
                    Tab[] tabs = tabList.ToArray();

                    // the focused tab's index among the tabs written below; when it is not written
                    // itself, the nearest written one before it
                    int tabIndex = -1;
                    for (int i = 0; i <= FocusedTabIndex && i < tabs.Length; i++)
                        if (tabs[i].SavesSession)
                            tabIndex++;
                    // Worked example: tabs [A saves, B does not, C saves] with focus on B give
                    // tabIndex 0 (A); with focus on C they give 1. If A does not save and has
                    // focus, the count stays at -1, and Max writes 0.
                    sessionWriter.WriteAttributeString("tabIndex", Math.Max(tabIndex, 0).ToString());

                    foreach (Tab tab in tabs) {
                        if (tab.SavesSession) {
                            try {
                                sessionWriter.WriteStartElement("view");
                                sessionWriter.WriteAttributeString("module", tab.Module.Name);

                                tab.SaveSession(sessionWriter);
                            } catch (Exception ex) {
                                Log(ex, true);
                            } finally {
                                // Closing the view element in finally keeps the file well formed
                                // even when a tab's own SaveSession throws partway through.
                                sessionWriter.WriteEndElement();
                            }
                        }
                    }
                }

                sessionWriter.WriteEndElement();
                sessionWriter.WriteEndDocument();
                sessionWriter.Close();
            } catch (Exception ex) {
                Log(ex, true);
            } finally {
                // a writer left open would keep every later save out of the file
                if (sessionWriter != null)
                    sessionWriter.Close();
                System.Threading.Monitor.Exit(sessionLock);
            }
        }

        /// <summary>
        /// A -startdir argument wins: it opens one FileManager tab at that directory and the
        /// session file is never read.
        /// </summary>
        public static void LoadSession() {
            if (programParameters.ContainsKey("startDir")) {
                SendMessageToModule("FileManager", "OpenTabGoToLocation", programParameters["startDir"]);
                return;
            }

            try {
                string sessionFile;

                if (programParameters.ContainsKey("session"))
                    sessionFile = programParameters["session"];
                else
                    sessionFile = AppDir + @"session.xml";

                if (!File.Exists(sessionFile))
                    throw new Exception("Session file does not exist");

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sessionFile);

                foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
                    try {
                        // A view that fails to load is logged and skipped, and the rest of the
                        // session still loads.
                        String module = node.Attributes["module"].Value;

                        ModuleManager.GetModule(module).CreateNewTab(null).LoadSession(node);
                    } catch (Exception ex) {
                        Log(ex, true);
                    }
                }

                // The setter already wraps out-of-range values, so tabIndex 5 with three tabs
                // becomes 0 and -2 becomes 1. The checks below change something only when no tab
                // loaded; then tabList[0] throws and the catch opens a default tab.
                FocusedTabIndex = int.Parse(doc.DocumentElement.Attributes["tabIndex"].Value);

                if (FocusedTabIndex >= tabList.Count)
                    FocusedTabIndex = tabList.Count - 1;

                if (FocusedTabIndex < 0)
                    FocusedTabIndex = 0;

                history.Add(tabList[FocusedTabIndex]);
            } catch {
                lock (tabList) {
                    foreach (Tab t in tabList)
                        t.BeforeClose();

                    tabList.Clear();
                }

                SendMessageToModule("FileManager", "OpenTabGoToLocation", "");
                FocusedTabIndex = 0;
            }
        }

        public static Tab CreateNewTab(String moduleName) {
            Module mod = ModuleManager.GetModule(moduleName);

            // For a single-instance module, an existing tab of the module's TabType is focused and
            // returned instead of creating a new one.
            if (mod.AllowOnlyOneInstance) {
                int index = 0;

                lock (tabList)
                    foreach (Tab tab in tabList) {
                        if (tab.GetType() == mod.TabType) {
                            FocusedTabIndex = index;
                            return tab;
                        }

                        index++;
                    }
            }

            Tab newTab = mod.CreateViewInstance();

            AddTab(newTab, mod);

            return newTab;
        }

        /// <summary>
        /// The new tab is inserted just right of the focused tab and takes focus; when the focused
        /// tab is last or the list is empty, it is appended. For example, with three tabs and focus
        /// 0, it goes to index 1 and focus becomes 1.
        /// </summary>
        public static void AddTab(Tab t, Module module) {
            lock (tabList) {
                if (FocusedTabIndex + 1 < tabList.Count) {
                    tabList.Insert(FocusedTabIndex + 1, t);
                    FocusedTabIndex++;
                } else {
                    tabList.Add(t);
                    FocusedTabIndex = tabList.Count - 1;
                }
            }

            // Init runs after the tab is already in the list and focused, and outside the lock.
            t.Init();

            lock (tabList)
                history.Add(tabList[FocusedTabIndex]);

            // Keeps the history at ten entries by dropping the oldest.
            if (history.Count > 10)
                history.RemoveAt(0);
        }

        public static void GoToNextTab() {
            // Wraps from the last tab to the first through the setter.
            FocusedTabIndex++;

            lock (tabList)
                history.Add(tabList[FocusedTabIndex]);

            if (history.Count > 10)
                history.RemoveAt(0);

            GuiManager.RefreshMainWindow();
        }

        public static void CenterToScreen() {
            GuiManager.MainWindow.CenterToScreen();
        }

        public static void GoToTab(int tabNum) {
            // An out-of-range number is ignored here, whereas next and previous wrap around.
            if (tabNum < tabList.Count && tabNum >= 0) {
                FocusedTabIndex = tabNum;
                GuiManager.RefreshMainWindow();
            }
        }

        public static void GoToPrevTab() {
            // Wraps from the first tab to the last through the setter.
            FocusedTabIndex--;
            history.Add(tabList[FocusedTabIndex]);

            if (history.Count > 10)
                history.RemoveAt(0);

            GuiManager.RefreshMainWindow();
        }

        /// <summary>
        /// For example, [A,B,C] with focus 0: A is removed, focus moves to 1, and A is inserted
        /// there, giving [B,A,C] with A still focused.
        /// </summary>
        public static void MoveTabToRight() {
            if (FocusedTabIndex + 1 >= tabList.Count)
                return;

            Tab currentTab;

            lock (tabList) {
                currentTab = tabList[FocusedTabIndex];
                tabList.RemoveAt(FocusedTabIndex++);

                tabList.Insert(FocusedTabIndex, currentTab);
            }

            GuiManager.RefreshMainWindow();
        }

        /// <summary>
        /// For example, [A,B,C] with focus 2: C is removed, focus moves to 1, and C is inserted
        /// there, giving [A,C,B].
        /// </summary>
        public static void MoveTabToLeft() {
            if (FocusedTabIndex == 0) return;

            Tab currentTab;

            lock (tabList) {
                currentTab = tabList[FocusedTabIndex];
                tabList.RemoveAt(FocusedTabIndex--);

                tabList.Insert(FocusedTabIndex, currentTab);
            }

            GuiManager.RefreshMainWindow();
        }

        /// <summary>
        /// Does nothing for a null tab or when only one tab is left, so at least one tab always
        /// stays open. The closed tab is removed from the history, and only after that is the
        /// history's last entry used as the tab to go back to.
        /// </summary>
        public static void CloseTab(Tab tab) {
            Tab previousTab;

            lock (tabList) {
                if (tabList.Count > 1 && tab != null) {
                    int tabIndex = tabList.IndexOf(tab);

                    tab.BeforeClose();
                    history.RemoveAll((v) => v == tab);
                    tabList.Remove(tab);

                    // When the focused tab closes and asks to go back, focus returns to the most
                    // recently visited tab that is still open.
                    if (history.Count > 0 && tab.GoBackToPrevTab && tabIndex == focusedTabIndex) {
                        previousTab = history[history.Count - 1];
                        FocusedTabIndex = tabList.IndexOf(previousTab);
                    } else if (FocusedTabIndex >= tabList.Count)
                        FocusedTabIndex = tabList.Count - 1;
                    else if (FocusedTabIndex > tabIndex)
                        FocusedTabIndex--;

                    GuiManager.RefreshMainWindow();
                }
            }
        }

        public static void KillThreadNow() {
            JobManager.KillLastJob();
        }

        public static void CloseActiveTab() {
            lock (tabList) {
                // CloseTab takes the same lock again, which works because a Monitor lock can be
                // re-entered by the thread that holds it.
                if (tabList.Count > 1)
                    CloseTab(tabList[FocusedTabIndex]);
            }
        }

        public static void ExitProto(Message m) {
            // The watcher is turned off first, so the writes made while shutting down do not
            // trigger settings reloads.
            if (settingsWatcher != null) {
                settingsWatcher.EnableRaisingEvents = false;
                settingsWatcher.Dispose();
                settingsWatcher = null;
            }

            GuiManager.MainWindow.Text = "Proto exiting";
            GuiManager.Dispose();

            GuiManager.MainWindow.Close();
        }

        public static void HideApp(Message m) {
            GuiManager.IsProtoVisible = false;
        }

        public static void Log(Exception ex) {
            Log(ex, true);
        }

        /// <summary>
        /// The innermost exception is the one reported. With ignore false, a modal dialog is shown
        /// and nothing is written to the log; TopMost is cleared so the dialog can come in front of
        /// the main window.
        /// </summary>
        public static void Log(Exception ex, bool ignore) {
            if (ex.GetBaseException() != null)
                ex = ex.GetBaseException();

            if (!ignore) {
                GuiManager.MainWindow.TopMost = false;
                new ExceptionForm(ex).ShowDialog();
                return;
            }

            SendMessageToModule("ProtoLog", "RegisterMessage", ex.Message + Environment.NewLine + ex.StackTrace);

            // syncLock keeps appends to proto.log from different threads from mixing; each entry
            // is a timestamp, the message, the stack trace and a blank line.
            lock (syncLock)
                using (StreamWriter sw = new StreamWriter(AppDir + @"proto.log", true)) {
                    sw.WriteLine(DateTime.Now.ToLongDateString() + " @ " + DateTime.Now.ToLongTimeString());
                    sw.WriteLine(ex.Message);
                    sw.WriteLine(ex.StackTrace);
                    sw.WriteLine(@"");
                }
        }

        private static object syncLock = new object();

        public static void PlayErrorSound() {
            // PlaySync blocks the calling thread until the sound has finished playing.
            errorSound.PlaySync();
        }
    }
}
