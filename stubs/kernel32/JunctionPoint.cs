/*
 * Stand-in for Monitor.Core.Utilities.JunctionPoint (an outside library over Windows' junction
 * points, reparse points of kernel32). Here a junction is a symbolic link to a folder: Delete
 * removes the link itself (libc unlink), leaving the folder it points to as it is.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Monitor.Core.Utilities
{
    public static class JunctionPoint
    {
        [DllImport("libc", SetLastError = true)]
        static extern int unlink(string path);

        public static void Delete(string junctionPoint)
        {
            string path = junctionPoint.TrimEnd(Path.DirectorySeparatorChar);
            if (unlink(path) != 0)
                throw new IOException(String.Format("Unable to delete junction point '{0}' (error {1})", path, Marshal.GetLastWin32Error()));
        }
    }
}
