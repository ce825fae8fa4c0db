using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Proto.Core.Utilities;
using System.Text;

namespace Proto.Core {
    /// <summary>
    /// Module/plugin represents very basic functional unit in Proto
    /// </summary>
    public abstract class Module {
        public abstract string Name { get; }
        public abstract string ModuleDescription { get; }
        public abstract bool AllowOnlyOneInstance { get; }
        public abstract string VersionNumber { get; }
        public abstract bool HasSettings { get; }
        public abstract bool Disabled { get; }
        public abstract Type TabType { get; }
        public List<Tab> OpenedTabs {
            get { return new List<Tab>(Engine.Tabs.FindAll(t => t.GetType() == TabType)); }
        }

        public Dictionary<string, string> KeyMappings {
            get; private set;
        }

        public Dictionary<string, string> MsgCallBacks { get; private set; }

        public int QueueID { get { return ModuleManager.GetAvailableModules().ToList().IndexOf(this) + 1; } }

        public string SettingsFile { get { return Engine.SettingsDir + Name + ".xml"; } }
        public volatile bool SettingsNeedSaving;
        public volatile bool SettingsAreBeingSaved;
        // the settings file's write time from the module's own last save, whose late watcher event is no outside change
        public DateTime SavedWriteTime;

        public Module() {
            KeyMappings = new Dictionary<string, string>();
            MsgCallBacks = new Dictionary<string, string>();
            SettingsNeedSaving = false;

            KeyMappings["F1"] = "ShowHelp";
            RegisterDefaultKeysMapping();
            RegisterDefaultMsgCallBacks();
        }

        /// <summary>
        /// Way to save settings manually --- or forcefully ignore/do saving in module
        /// </summary>
        public virtual void UnloadModule() {
            if (SettingsNeedSaving) SaveSettings();
        }

        /// <summary>
        /// [SETTINGS] writes out all settings in the xml file
        /// </summary>
        public void SaveSettings() {
            if (!HasSettings) return;
            SettingsAreBeingSaved = true;
            try {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = Encoding.UTF8;
                if (!Directory.Exists(Engine.SettingsDir)) Directory.CreateDirectory(Engine.SettingsDir);

                using (XmlWriter writer = XmlWriter.Create(SettingsFile, settings)) {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("settings"); //<settings>
                    SaveSettings(writer);
                    writer.WriteEndElement(); // </settings>
                    writer.WriteEndDocument();
                }
                SavedWriteTime = File.GetLastWriteTimeUtc(SettingsFile);
                SettingsNeedSaving = false;
            } catch (Exception e) {
                Engine.Log(e, true);
            }
            SettingsAreBeingSaved = false;
        }

        public virtual void Undo(Tab forTab) { }

        protected virtual void SaveSettings(XmlWriter writer) { }

        /// <summary>
        /// [SETTINGS] Reads settings from the module's xml file
        /// </summary>
        public void LoadSettings() {
            if (!HasSettings) return;

            try {
                if (File.Exists(SettingsFile)) {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(SettingsFile);
                    LoadSettings(doc.DocumentElement);
                }
            } catch (Exception e) {
                Engine.Log(e, true);
            }
        }

        protected virtual void PreparePluginForUsage() { }

        protected virtual void LoadSettings(XmlNode file) {
        }

        protected virtual void RegisterDefaultKeysMapping() { }

        private void RegisterDefaultMsgCallBacks() { }

        /// <summary>
        /// Initializes module functionality before first use
        /// </summary>
        /// <returns></returns>
        public Module Init() {
            PreparePluginForUsage();
            LoadSettings();
            return this;
        }

        /// <summary>
        /// Vytvori novy tab noveho typu / instance pro vstupy od uzivatele...
        /// </summary>
        /// <returns>Novy tab patrici do tohoto modulu</returns>
        public virtual Tab CreateNewTab(Message m) {
            return Engine.CreateNewTab(Name);
        }

        /// <summary>
        /// Tohleto je spis instance pouzita jen pro render, nemela by si pamatovat data z prikazu (nebot jich muze byt vic)!
        /// </summary>
        /// <returns>Jedina instance tabu patrici do tohoto modulu pro render</returns>
        public Tab CreateViewInstance() {
            try {
                return (Tab)TabType.Assembly.CreateInstance(TabType.FullName);
            } catch (Exception e) {
                Engine.Log(e, true);
            }
            return null;
        }

        /// <summary>
        /// Zpracování zpráv (call)... 
        ///    pokud nezpracovava, tak zkusi typickeho invoke membera - vola metodu modulu danou podle zpravy
        /// </summary>
        /// <param name="m">zprava/message neboli prikaz pro plugin</param>
        /// <returns>true pokud byla zprava zpracovana</returns>
        public virtual bool ProcessMessage(Message m) {
            //search for hints - major part of message system
            if (Name != "Help") Engine.SendMessageToModule("Help", "ShowHint", new string[] { Name, m.Name });

            if (MsgCallBacks.ContainsKey(m.Name)) {
                String[] spliced = m.Name.Split('/');
                string module = spliced[0];
                string msg = spliced[1];
                if (Engine.SendMessageToModule(module, new Message(msg, m.Parameters, m.OnFinishedCallback)))
                    return true;
            }

            try {
                GetType().InvokeMember(m.Name, BindingFlags.InvokeMethod, null, this, new Object[] { m });
                return true;
            } catch (Exception e) {
                string.Format("@Message: {0} (param: {1}) - EXCEPTION: {2}", m.Name, m.Parameters, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Registers keyboard commands from tabs to engine.
        /// </summary>
        public virtual void RegisterPluginExtensions() {
        }
    }
}
