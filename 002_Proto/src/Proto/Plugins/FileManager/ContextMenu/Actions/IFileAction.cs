/*
 * Base type for file manager context-menu actions: display name, extension filter, availability
 * check, and the action itself.
 */
using System.Collections.Generic;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager.ContextMenu.Actions
{
    public abstract class IFileAction
    {
        public bool Enabled = true;

        public abstract string Name { get; }

        /// <summary>
        /// Slash-separated extensions, with "." for folders and drives; empty accepts everything.
        /// </summary>
        public abstract string DefaultExtensionsSupported { get; }

        public abstract void Action(IEnumerable<DriveElement> elements);

        public virtual bool IsAvailableFor(IEnumerable<DriveElement> elements)
        {
            return true;
        }
    }
}
