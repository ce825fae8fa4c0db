/*
 * Stand-in for EjectMedia (Windows' DeviceIoControl lock, dismount and eject of a removable
 * drive). Here a drive is a mount point: Eject unmounts it with the system's umount (then ejects
 * the medium with eject when that program is there) and tells whether the unmount succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Proto.Core.Utilities
{
    public static class EjectMedia
    {
        public static bool Eject(string drive)
        {
            string mount = PathOperator.ToSystemDirPath(drive);
            if (mount.Length > 1)
                mount = mount.TrimEnd(Path.DirectorySeparatorChar);
            if (Run("umount", mount) != 0)
                return false;
            Run("eject", mount);
            return true;
        }

        static int Run(string program, string argument)
        {
            try
            {
                var psi = new ProcessStartInfo(program, "\"" + argument + "\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
