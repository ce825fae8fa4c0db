using System;
using System.IO;
using System.Runtime.InteropServices;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Asks for the target of a symbolic link, then for its name (the target's name offered), and
    /// makes the link in the given folder (Windows' CreateSymbolicLink).
    /// </summary>
    public class SymLinkPrompt : Prompt
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

        public SymLinkPrompt(Tab t, string dir)
            : base(t, "Please provide the target of the symbolic link: ", "", null)
        {
            TextInBackground = "symbolic link";
            onOk = p =>
            {
                string target = Value.Trim().Trim('"');
                bool isDir = Directory.Exists(target);
                if (!isDir && !File.Exists(target))
                {
                    Engine.Message = String.Format("Path '{0}' couldn't be found", target);
                    return;
                }
                var name = new Prompt(t, "Please provide the name of the symbolic link: ", PathOperator.GetName(target), n =>
                {
                    string link = dir + (n as Prompt).Value.Trim();
                    if (CreateSymbolicLink(PathOperator.ToSystemDirPath(link), PathOperator.ToSystemDirPath(target), isDir ? 1 : 0))
                        Engine.Message = "Symbolic link created";
                    else
                        Engine.Message = String.Format("Can't create symbolic link (error {0})", Marshal.GetLastWin32Error());
                });
                name.TextInBackground = "symbolic link";
            };
        }
    }
}
