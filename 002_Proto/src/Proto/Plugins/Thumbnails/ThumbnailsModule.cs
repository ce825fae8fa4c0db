/*
 * Declares the "Thumbnails" module, whose tabs are ThumbnailsView instances, with fixed settings:
 * never disabled, several instances allowed, no settings, no description and no plugin extensions.
 * It registers default bindings from key-combination text to action names. OpenHere opens a new
 * tab of this module on the path given in a message.
 */
using System;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.Thumbnails
{
    class ThumbnailsModule : Module
    {
        public override string Name
        {
            get { return "Thumbnails"; }
        }

        public override bool Disabled
        {
            get { return false; }
        }

        public override string ModuleDescription
        {
            get { return ""; }
        }


        public override bool AllowOnlyOneInstance
        {
            get { return false; }
        }

        public override bool HasSettings
        {
            get { return false; }
        }

        public override Type TabType
        {
            get { return typeof(ThumbnailsView); }
        }

        protected override void RegisterDefaultKeysMapping()
        {
            // Keys are written as modifier words before the key name. Some actions have two keys:
            // Return and ctrl H both give ViewFile, ctrl Return and Tab both give OpenWithProgram,
            // and Apps and ctrl OemPeriod both give OpenExplorerContextMenu.
            KeyMappings.Add("Return", "ViewFile");
            KeyMappings.Add("alt Return", "OpenFolderInExplorer");
            KeyMappings.Add("shift Return", "ExecuteElm");
            KeyMappings.Add("ctrl Return", "OpenWithProgram");
            KeyMappings.Add("Tab", "OpenWithProgram");

            KeyMappings.Add("ctrl C", "CopyPath");
            KeyMappings.Add("alt C", "AddPath");
            KeyMappings.Add("ctrl shift C", "CopyFilename");
            KeyMappings.Add("alt shift C", "AddFilename");
            KeyMappings.Add("ctrl alt C", "CopyFilesContent");

            KeyMappings.Add("Delete", "DeleteToRecycleBin");
            KeyMappings.Add("shift Delete", "DeleteForever");
            KeyMappings.Add("alt Delete", "SecureDelete");

            KeyMappings.Add("ctrl Space", "GetElementInfo");

            KeyMappings.Add("ctrl U", "OpenCommandLineHere");
            KeyMappings.Add("alt A", "SelectFilesOrFolders");
            KeyMappings.Add("ctrl O", "SelectFromClipboard");

            KeyMappings.Add("ctrl H", "ViewFile");

            KeyMappings.Add("Apps", "OpenExplorerContextMenu");
            KeyMappings.Add("ctrl OemPeriod", "OpenExplorerContextMenu");
            KeyMappings.Add("ctrl Oemcomma", "OpenProtoContextMenu");
        }

        public override void RegisterPluginExtensions()
        {
        }

        public override string VersionNumber
        {
            get { return "0.6"; }
        }


        /// <summary>
        /// The new tab is requested by this module's Name, and its Path comes from the first
        /// message parameter; a parameter that isn't a string gives a null path.
        /// </summary>
        public void OpenHere(Message m)
        {
            String path = m.Parameters[0] as String;
            (Engine.CreateNewTab(this.Name) as ThumbnailsView).Path = path;
        }

        /// <summary>
        /// Adds nothing to the base handling of messages.
        /// </summary>
        public override bool ProcessMessage(Message m)
        {
            return base.ProcessMessage(m);
        }
    }
}
