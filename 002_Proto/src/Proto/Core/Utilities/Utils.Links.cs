using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Proto.Core.Utilities
{
    public static partial class Utils
    {
        [DllImport("libc", EntryPoint = "chmod")]
        private static extern int Chmod(string path, int mode);

        /// <summary>
        /// Writes a shortcut to target at linkPath: here an executable script that starts the
        /// target with the arguments it is given (a folder or document through the desktop's opener).
        /// </summary>
        public static void CreateLink(string target, string linkPath)
        {
            string run = Directory.Exists(target) || !target.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? "xdg-open " : "mono ";
            File.WriteAllText(linkPath, String.Format("#!/bin/sh\nexec {0}\"{1}\" \"$@\"\n", run, target.Replace("\"", "\\\"")));
            Chmod(linkPath, Convert.ToInt32("755", 8));
        }
    }
}
