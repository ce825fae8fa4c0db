/*
 * Displays the log module's message list as a tab, with keys to move through, remove, copy and
 * clear entries. Every access to the list here happens under a lock on the list object itself, and
 * the list is fetched from the owning LogModule on each use rather than stored.
 */
using System.Drawing;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Plugins.FileManager;
using System.Windows.Forms;

namespace Proto.Plugins.ProtoLog
{
    public class LogView:Tab
    {
        VerticalList<TwoColumns> Messages {
            get {
                return (Module as LogModule).Messages;
            }
        }
        public override string Name
        {
            get { return "#Proto Log"; }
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
        /// <summary>
        /// The constructor selects the newest entry immediately, so the view opens at the top of
        /// the log.
        /// </summary>
        public LogView():base()
        {
            RefreshList();
            Message = "Press ctrl+e to clear the log";
        }

        public override void DrawView(System.Drawing.Graphics g)
        {
            lock (Messages)
            {
                Messages.Draw(g);
            }
        }
        
        /// <summary>
        /// The base tab gets the key first; only keys it does not handle reach the list.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
                return true;
            lock (Messages)
            {
                return Messages.ProcessKey(key);
            }
        }
        /// <summary>
        /// Selects the newest entry (the list keeps the newest on top) and redraws.
        /// </summary>
        internal void RefreshList()
        {
            lock (Messages)
            {
                Messages.ProcessKey(new ProtoKey(Keys.Home));
            }
            Refresh();
        }

        public void RemoveEntry()
        {
            // An empty list returns at once, so RemoveAt never gets an index from an empty list.
            lock (Messages)
            {
                if (Messages.Items.Count == 0)
                    return;
                Messages.RemoveAt(Messages.SelectedIndex);
            }
        }

        public void CopyEntry()
        {
            lock (Messages)
            {
                Engine.OS.ClipboardSetText(Messages.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// RefreshList takes the same lock again; this nests without blocking because monitor locks
        /// are re-entrant for the same thread.
        /// </summary>
        public void Clear()
        {
            lock (Messages)
            {
                Messages.Clear();
                RefreshList();
            }
        }
    }
}
