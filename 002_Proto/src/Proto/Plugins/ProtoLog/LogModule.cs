/*
 * Keeps the in-memory log shown by the ProtoLog tab. RegisterMessage splits an incoming text into
 * lines and inserts them at the top of a two-column list, with a timestamp beside the first line
 * of each message. Rows are added under a lock on the list, and alt+0 opens the tab.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Proto.Core;
using Proto.Core.Controls;

namespace Proto.Plugins.ProtoLog
{
    public class LogModule : Core.Module
    {        
        /// <summary>
        /// The list is locked by RegisterMessage while rows are inserted, and each row holds an
        /// optional timestamp column and a message column.
        /// </summary>
        internal VerticalList<TwoColumns> Messages = new VerticalList<TwoColumns>(new Rectangle(25, 35, 700, 200), true, false);

        public override string Name { get { return "ProtoLog"; } }
        public override string ModuleDescription { get { return ""; } }
        public override bool Disabled { get { return false; } }

        public override bool AllowOnlyOneInstance
        {
            get { return true; }
        }

        public override bool HasSettings
        {
            get { return false; }
        }      

        public override Type TabType
        {
            get { return typeof (LogView); }
        }

        public override string VersionNumber
        {
            get { return "0.1"; }
        }        

        #region SETTINGS

        protected override void PreparePluginForUsage()
        {
            base.PreparePluginForUsage();
        }

		protected override void RegisterDefaultKeysMapping()
        {
			Core.Engine.RegisterGlobalKey("alt 0", Name, "CreateNewTab");

			KeyMappings.Add("Delete", "RemoveEntry");
			KeyMappings.Add("ctrl C", "CopyEntry");
			KeyMappings.Add("ctrl E", "Clear");
        }
        #endregion        

        public override void RegisterPluginExtensions()
        {
        }

        public void RegisterMessage(Message m)
        {
            // the names are fixed, so a message sent before the theme is loaded keeps them too
            string fontName = "tab";
            string colorName = "foreground";
            var timestamp = new ProtoControl(Point.Empty, fontName, colorName)
                                {
                                    Text = String.Format("{0}:", DateTime.Now.ToLongTimeString())
                                };

            var messages = (string)m.Parameters[0];
            // Locking the list keeps lines of two messages logged at once from interleaving.
            lock (Messages) 
            { 
                // Lines are inserted in reverse at index 0, so they end up in their original order
                // above older entries. "a" and "b" become b inserted, then a inserted, giving a, b
                // at the top. An empty text adds nothing.
                IEnumerable<string> reversed = messages.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries).Reverse();
                int idx = 0;
                foreach (string singleMessage in reversed)
                {
                    var message = new ProtoControl(Point.Empty, fontName, colorName) { Text = singleMessage };
                    var twoColumns = new TwoColumns()
                                         {
                                             Column1 = (idx == reversed.Count() - 1) ? timestamp : null,
                                             Column2 = message,
                                             SecondColumnPosX = 100,
                                             Focused = false
                                         };
                    Messages.Add(0, twoColumns);
                    idx++;
                }
            }
        }
    }
}
