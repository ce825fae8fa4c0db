/*
 * Registers the Regedit module, a FileModule whose tabs are RegeditView, which allows several
 * instances and has no settings. Its key setup keeps the inherited mappings only for the listed
 * commands and adds a global alt 6 shortcut that creates a new tab.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;

using Microsoft.Win32;
using System.Collections.Generic;

using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

using Proto.Plugins.FileManager;

namespace Proto.Plugins.Regedit
{
    public class RegeditModule : FileModule
    {
        public override string Name
        {
            get { return "Regedit"; }
        }

        public override string ModuleDescription
        {
            get { return "Describe Regedit"; }
        }


        public override bool AllowOnlyOneInstance
        {
            get { return false; }
        }

        public override Type TabType
        {
            get { return typeof(RegeditView); }
        }

        public override bool HasSettings
        {
            get { return false; }
        }

        protected override void RegisterDefaultKeysMapping()
        {
            // The base mappings must be registered first, because the loop below prunes them.
            base.RegisterDefaultKeysMapping();


            Engine.RegisterGlobalKey("alt 6", "Regedit", "CreateNewTab");

            // remove all other mappings
            string[] exceptionCmds = new string[]
            {
                "AddFilename",
                "AddPath",
                "ChangeSortingDirection",
                "ChangeSortingType",
                "CopyFilename",
                "CopyFilesContent",
                "CopyPath",
                "DeleteForever",
                "DeleteToRecycleBin",
                "SecureDelete",
                "DuplicateTab",
                "ExecuteElm",
                "GetElementInfo",
                "GoUp",
                "GoToDirFromClipboard",
                "MoveDown",
                "MoveDownAndSelect",
                "MoveLeft",
                "MoveLeftAndSelect",
                "MoveRight",
                "MoveRightAndSelect",
                "MoveUp",
                "MoveUpAndSelect",
                "Rename",
                "ReSelect",
                "SelectAll",
                "SelectElement",
                "SelectFilesOrFolders",
                "SelectFromClipboard"
            };

            // The keys are copied into a list so entries can be removed from KeyMappings during
            // the loop.
            List<string> keysMappingsKeys = new List<string>(KeyMappings.Keys);
            foreach (string key in keysMappingsKeys)
            {
                // IndexOf returns -1 when the mapped command is not listed. For example, a key
                // mapped to Rename stays, and a key mapped to any unlisted command is removed.
                if (Array.IndexOf(exceptionCmds, KeyMappings[key]) == -1)
                {
                    KeyMappings.Remove(key);
                }
            }
            

        }


    }
}
