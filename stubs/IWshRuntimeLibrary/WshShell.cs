/*
 * Stand-in for the Windows Script Host object model (COM library IWshRuntimeLibrary), only the members
 * Proto calls: WshShell.CreateShortcut(path) -> IWshShortcut (FullName, TargetPath, Arguments,
 * WorkingDirectory, Save). A shortcut here is an executable shell script that keeps its fields in
 * "# Key=Value" lines and starts its target with the shortcut's arguments and the ones it is given
 * (a .exe that is not executable through mono, a folder or document through the desktop's opener,
 * xdg-open), so Process.Start of the shortcut file runs the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        /// <summary>
        /// The shortcut at that path, read from the file when it is one; a new empty one otherwise
        /// (nothing is written before Save).
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(Path.GetFullPath(pathLink));
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const string Header = "#!/bin/sh";

        public string FullName { get; private set; }
        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            TargetPath = Arguments = WorkingDirectory = "";
            if (!File.Exists(fullName))
                return;
            var fields = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(fullName))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("# ") && eq > 2)
                    fields[line.Substring(2, eq - 2)] = line.Substring(eq + 1);
            }
            string value;
            if (fields.TryGetValue("TargetPath", out value)) TargetPath = value;
            if (fields.TryGetValue("Arguments", out value)) Arguments = value;
            if (fields.TryGetValue("WorkingDirectory", out value)) WorkingDirectory = value;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            sb.Append(Header).Append('\n');
            sb.Append("# Proto shortcut").Append('\n');
            sb.Append("# TargetPath=").Append(TargetPath).Append('\n');
            sb.Append("# Arguments=").Append(Arguments).Append('\n');
            sb.Append("# WorkingDirectory=").Append(WorkingDirectory).Append('\n');
            if (WorkingDirectory != "")
                sb.Append("cd ").Append(Quote(WorkingDirectory)).Append(" 2>/dev/null").Append('\n');
            sb.Append("if [ -f ").Append(Quote(TargetPath)).Append(" ] && [ -x ").Append(Quote(TargetPath)).Append(" ]; then").Append('\n');
            sb.Append("    exec ").Append(Quote(TargetPath)).Append(Arguments == "" ? "" : " " + Arguments).Append(" \"$@\"").Append('\n');
            sb.Append("fi").Append('\n');
            if (TargetPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                sb.Append("exec mono ").Append(Quote(TargetPath)).Append(Arguments == "" ? "" : " " + Arguments).Append(" \"$@\"").Append('\n');
            else
                sb.Append("exec xdg-open ").Append(Quote(TargetPath)).Append('\n');
            File.WriteAllText(FullName, sb.ToString());
            // rwxr-xr-x, so the shell can run the shortcut
            chmod(FullName, Convert.ToUInt32("755", 8));
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int chmod(string path, uint mode);

        private static string Quote(string s)
        {
            return "'" + s.Replace("'", "'\\''") + "'";
        }
    }
}
