using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Core.Prompts
{
    /// <summary>
    /// Asks for a file or folder name; Tab completes the typed name from the names in the folder
    /// of the given path.
    /// </summary>
    public class ProvideFileNamePrompt : Prompt
    {
        private readonly string dir;

        public ProvideFileNamePrompt(Tab t, string message, string defaultValue, Action<IPrompt> onOk, string path, Action<IPrompt> onCancel = null)
            : base(t, message, defaultValue, onOk, onCancel)
        {
            dir = path == null ? "" : path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (key.Key == Keys.Tab && !key.Shift && !key.Ctrl && !key.Alt && Directory.Exists(dir))
            {
                string typed = Value;
                string match = Directory.GetFileSystemEntries(dir).Select(PathOperator.GetName)
                    .Where(n => n.StartsWith(typed, StringComparison.OrdinalIgnoreCase) && n != typed)
                    .OrderBy(n => n).FirstOrDefault();
                if (match != null)
                    Value = match;
                return true;
            }
            return base.ProcessKey(key);
        }
    }
}
