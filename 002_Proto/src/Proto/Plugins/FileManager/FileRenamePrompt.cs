using System;
using Proto.Core;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Asks for the new name of a file, folder or drive; keeps the original path and the module
    /// message to answer when done.
    /// </summary>
    public class FileRenamePrompt : Prompt
    {
        public string OriginalPath { get; private set; }
        public Message ModuleMessage { get; private set; }

        public FileRenamePrompt(Tab t, string message, string defaultValue, Action<IPrompt> onOk, string originalPath, Message moduleMessage)
            : base(t, message, defaultValue, onOk)
        {
            OriginalPath = originalPath;
            ModuleMessage = moduleMessage;
        }
    }
}
