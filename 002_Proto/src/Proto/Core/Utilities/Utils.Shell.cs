using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Proto.Core.Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// The start info to shell-execute a path as Windows does. Mono's shell-execute runs only
        /// programs, so here a folder, or a file that is neither executable nor a .exe, is opened
        /// with the desktop's opener (xdg-open) instead.
        /// </summary>
        public static ProcessStartInfo ShellStartInfo(ProcessStartInfo info)
        {
            string path = info.FileName;
            if (Path.DirectorySeparatorChar != '/' || !info.UseShellExecute)
                return info;
            if (Directory.Exists(path) || (File.Exists(path) && access(path, 1) != 0 && !path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
                return new ProcessStartInfo("xdg-open", "'" + path.Replace("'", "'\\''") + "'") { WorkingDirectory = info.WorkingDirectory, UseShellExecute = false };
            return info;
        }

        [DllImport("libc")]
        private static extern int access(string path, int mode);
    }
}
