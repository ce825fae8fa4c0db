using System;
using System.Collections.Generic;
using System.Xml;
using Proto.Core;
using Proto.Core.Controls;

namespace Proto.Plugins.Links
{
    /// <summary>
    /// The bookmarks: alt 7 opens them. Its settings (Bookmarks.xml) keep the links, at first the
    /// system folders; a system folder opens where this machine keeps it (sysDirs).
    /// </summary>
    public class BookmarksModule : Module
    {
        public ElementList elementList = new ElementList();
        public Dictionary<string, string> sysDirs = new Dictionary<string, string>();

        public override string Name                  { get { return "Bookmarks"; } }
        public override bool Disabled                { get { return false; } }
        public override string ModuleDescription     { get { return "Bookmarked folders and files, with the system folders; type to filter, Return opens."; } }
        public override bool AllowOnlyOneInstance    { get { return true; } }
        public override bool HasSettings             { get { return true; } }
        public override Type TabType                 { get { return typeof(BookmarksView); } }
        public override string VersionNumber         { get { return "0.1"; } }

        protected override void RegisterDefaultKeysMapping()
        {
            Engine.RegisterGlobalKey("alt 7", Name, "CreateNewTab");
            KeyMappings["ctrl Back"] = "ClearLine";
            KeyMappings["Delete"] = "DeleteLink";
            KeyMappings["Down"] = "MoveDown";
            KeyMappings["Up"] = "MoveUp";
            KeyMappings["Left"] = "MoveLeft";
            KeyMappings["Right"] = "MoveRight";
            KeyMappings["ctrl R"] = "Rename";
            KeyMappings["Return"] = "OpenLink";
            KeyMappings["Apps"] = "OpenExplorerContextMenu";
            KeyMappings["ctrl OemPeriod"] = "OpenExplorerContextMenu";
        }

        protected override void PreparePluginForUsage()
        {
            AddSysDir("Desktop", Environment.SpecialFolder.Desktop);
            AddSysDir("Documents", Environment.SpecialFolder.MyDocuments);
            AddSysDir("Music", Environment.SpecialFolder.MyMusic);
            AddSysDir("Pictures", Environment.SpecialFolder.MyPictures);
            AddSysDir("Videos", Environment.SpecialFolder.MyVideos);
            AddSysDir("Home", Environment.SpecialFolder.UserProfile);
            AddSysDir("Program Files", Environment.SpecialFolder.ProgramFiles);
            sysDirs["Temp"] = System.IO.Path.GetTempPath();

            // a first run has no Bookmarks.xml: the system folders are the bookmarks, written out
            lock (elementList.SyncObject)
            {
                foreach (var sysDir in sysDirs)
                    elementList.AddElement(new ListElement(sysDir.Key, sysDir.Value, ListElementType.Directory));
                elementList.Sort();
            }
            SettingsNeedSaving = !System.IO.File.Exists(SettingsFile);
        }

        private void AddSysDir(string name, Environment.SpecialFolder folder)
        {
            string path = Environment.GetFolderPath(folder);
            if (path != "")
                sysDirs[name] = path;
        }

        protected override void LoadSettings(XmlNode node)
        {
            lock (elementList.SyncObject)
            {
                elementList.Clear();
                foreach (XmlNode link in node.SelectNodes("link"))
                    if (link.Attributes["name"] != null && link.Attributes["path"] != null)
                        elementList.AddElement(new ListElement(link.Attributes["name"].Value, link.Attributes["path"].Value,
                            System.IO.File.Exists(link.Attributes["path"].Value) ? ListElementType.File : ListElementType.Directory));
                elementList.Sort();
                elementList.ApplyFilter("");
            }
        }

        protected override void SaveSettings(XmlWriter writer)
        {
            lock (elementList.SyncObject)
                foreach (ListElement link in elementList.Elements)
                {
                    writer.WriteStartElement("link");
                    writer.WriteAttributeString("name", link.Name);
                    writer.WriteAttributeString("path", link.Path);
                    writer.WriteEndElement();
                }
        }
    }
}
