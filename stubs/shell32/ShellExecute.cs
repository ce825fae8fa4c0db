/*
 * Stand-in for the Windows shell's ShellExecute of a document, which Process.Start reaches on
 * Windows: Mono here starts only programs that way (its own hand-off to xdg-open fails), so a file
 * that is no program is opened with the desktop's opener, xdg-open, in the same working folder.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace Shell32
{
    public static class ShellExecute
    {
        public static Process Start(ProcessStartInfo info)
        {
            try
            {
                return Process.Start(info);
            }
            catch (Win32Exception)
            {
                return Process.Start(new ProcessStartInfo("xdg-open", "\"" + info.FileName + "\"") { WorkingDirectory = info.WorkingDirectory });
            }
        }
    }
}
