using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Controls;
using ProtoCore.Plugins.Ftp;

namespace Proto.Plugins.Ftp
{
    /// <summary>
    /// Lists the FTP module's saved connections: Up and Down choose one, Return takes it, Escape
    /// cancels.
    /// </summary>
    class FtpPrompt : Prompt
    {
        private VerticalList<ProtoControl> list;

        public FtpSetting SelectedSetting
        {
            get { return list.SelectedItem == null ? null : list.SelectedItem.Tag as FtpSetting; }
        }

        public FtpPrompt(Tab owner, Action<IPrompt> onOk, Action<IPrompt> onCancel) : base(owner)
        {
            this.onOk = onOk;
            this.onCancel = onCancel;
            exitStatus = DialogResult.OK;
            PromptMessage = "";
            TextInBackground = "ftp";

            list = new VerticalList<ProtoControl>(new Rectangle(30, 35, 600, 165), true, false);
            foreach (FtpSetting setting in ((FtpModule)ModuleManager.GetModule("Ftp")).Connections)
                list.Add(new ProtoControl { Text = setting.ToString(), Tag = setting });
            tabControls.Add(list);
            FocusControl(list);
            Message = list.Items.Count == 0 ? "No saved connections: add them to Settings/Ftp.xml" : "Choose a saved connection";
        }
    }
}
