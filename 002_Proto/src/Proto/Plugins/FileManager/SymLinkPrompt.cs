using System;
using System.IO;
using System.Runtime.InteropServices;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileManager
{
    /// <summary>
    /// Asks for the target of a symbolic link and makes the link, named as the target, in the
    /// given folder (Windows' CreateSymbolicLink).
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
                string link = dir + PathOperator.GetName(target);
                if (!isDir && !File.Exists(target))
                    Engine.Message = String.Format("Path '{0}' couldn't be found", target);
                else if (CreateSymbolicLink(PathOperator.ToSystemDirPath(link), PathOperator.ToSystemDirPath(target), isDir ? 1 : 0))
                    Engine.Message = "Symbolic link created";
                else
                    Engine.Message = String.Format("Can't create symbolic link (error {0})", Marshal.GetLastWin32Error());
            };
        }
    }
}
