/*
 * Shows a file-view tab for a remote file server that the user picks through a prompt. Init
 * creates the prompt with OK and cancel callbacks: OK records the selected connection
 * setting, and cancel closes the tab. Until a setting is chosen, the tab title asks for a server;
 * after that it reads user@host. The file-operation overrides only call the base file view.
 */
using System.Windows.Forms;
using Proto.Plugins.FileManager;
using Proto.Core;
using ProtoCore.Plugins.Ftp;

namespace Proto.Plugins.Ftp
{
    class FtpView : FileView
    {
        FtpPrompt prompt;
        FtpSetting currentConnection = null;

        public override string Name
        {
            get
            {
                // currentConnection stays null until the prompt's OK callback runs, so null means
                // no server has been chosen yet.
                if (currentConnection == null)
                    return "Choose FTP server";
                return currentConnection.UserName + "@" + currentConnection.Host;
            }
        }

        public override bool SavesSession
        {
            get
            {
                return false;
            }
        }

        public override bool GoBackToPrevTab
        {
            get
            {
                return false;
            }
        }

        public FtpView()
        {
        }

        // the prompt attaches itself in the tab's place in Engine.Tabs, where the tab is from Init on
        public override void Init()
        {
            base.Init();
            this.prompt = new FtpPrompt(this, onOK, onCancel);
        }

        private void onOK(IPrompt p)
        {
            // From here on, the tab's Name changes from the prompt text to user@host.
            currentConnection = prompt.SelectedSetting;
        }

        private void onCancel(IPrompt p)
        {
            // Cancelling without choosing a server closes the whole tab rather than leaving it
            // empty.
            CloseTab();
        }

        public override void AddFilename()
        {
            base.AddFilename();
        }

        public override void AddPath()
        {
            base.AddPath();
        }

        public override void CanHandleDrop(System.Windows.Forms.DragEventArgs e)
        {
            base.CanHandleDrop(e);
        }

        public override void ChangeSortingDirection()
        {
            base.ChangeSortingDirection();
        }

        public override void ChangeSortingType()
        {
            base.ChangeSortingType();
        }

        public override void Compress()
        {
            base.Compress();
        }

        public override void Copy()
        {
            base.Copy();
        }
    }
}
