using System;
using System.Collections.Generic;
using System.Xml;
using Proto.Core;
using Proto.Plugins.FileManager;
using ProtoCore.Plugins.Ftp;

namespace Proto.Plugins.Ftp
{
    /// <summary>
    /// FTP tabs: alt 8 opens one, which asks for one of the saved connections of Ftp.xml; the tab
    /// takes the file manager's keys.
    /// </summary>
    public class FtpModule : FileModule
    {
        internal List<FtpSetting> Connections = new List<FtpSetting>();

        public override string Name                  { get { return "Ftp"; } }
        public override string ModuleDescription     { get { return "A file tab on a saved FTP connection."; } }
        public override bool AllowOnlyOneInstance    { get { return false; } }
        public override bool HasSettings             { get { return true; } }
        public override Type TabType                 { get { return typeof(FtpView); } }

        protected override void RegisterDefaultKeysMapping()
        {
            base.RegisterDefaultKeysMapping();
            Engine.RegisterGlobalKey("alt 8", "Ftp", "CreateNewTab");
        }

        protected override void PreparePluginForUsage()
        {
            // a first run has no Ftp.xml: it is written out to show the form of a connection
            SettingsNeedSaving = !System.IO.File.Exists(SettingsFile);
        }

        protected override void LoadSettings(XmlNode node)
        {
            var connections = new List<FtpSetting>();
            foreach (XmlNode connection in node.SelectNodes("connection"))
            {
                bool modified = false;
                connections.Add(new FtpSetting
                {
                    UserName = Proto.Core.Utilities.Utils.SetFromAttribute(connection, "user", "", ref modified),
                    Host = Proto.Core.Utilities.Utils.SetFromAttribute(connection, "host", "", ref modified),
                    Protocol = Proto.Core.Utilities.Utils.SetFromAttribute(connection, "protocol", FtpProtocol.FTP, ref modified)
                });
            }
            Connections = connections;
        }

        protected override void SaveSettings(XmlWriter writer)
        {
            writer.WriteComment(" <connection user=\"name\" host=\"ftp.example\" protocol=\"FTP/SFTP/SCP/SCPWithFallBack\" /> ");
            foreach (FtpSetting setting in Connections)
            {
                writer.WriteStartElement("connection");
                writer.WriteAttributeString("user", setting.UserName);
                writer.WriteAttributeString("host", setting.Host);
                writer.WriteAttributeString("protocol", setting.Protocol.ToString());
                writer.WriteEndElement();
            }
        }
    }
}
