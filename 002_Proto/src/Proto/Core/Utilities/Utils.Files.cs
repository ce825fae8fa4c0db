using System;
using System.IO;
using System.Linq;

namespace Proto.Core.Utilities
{
    public static partial class Utils
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// A size in bytes as people read it: "512 B", "1.5 KB", "2.25 GB".
        /// </summary>
        public static string SizeToString(decimal size)
        {
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? String.Format("{0} B", size) : String.Format("{0:0.##} {1}", size, SizeUnits[unit]);
        }

        /// <summary>
        /// The paths or names on the clipboard: its file list, else its text's non-empty lines.
        /// </summary>
        public static string[] GetFileListFromClipboard()
        {
            string text = Engine.OS.ClipboardGetText();
            if (String.IsNullOrEmpty(text))
                return new string[0];
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).Where(l => l != "").ToArray();
        }

        /// <summary>
        /// The path itself when nothing is there, else the first free one with a number added to
        /// the name (screenshot.jpg, screenshot01.jpg, screenshot02.jpg...).
        /// </summary>
        public static string GetNewFileName(string path)
        {
            string dir = PathOperator.GetParentDirPath(path);
            string name = PathOperator.GetNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            for (int i = 1; File.Exists(path) || Directory.Exists(path); i++)
                path = dir + name + i.ToString().PadLeft(2, '0') + ext;
            return path;
        }
    }
}
