/*
 * Splits and rebuilds file-system paths as plain strings, without touching the disk. When reading,
 * both the backslash and the platform separator count as separators, while rebuilt paths use the
 * platform separator. GetName is the base that the extension helpers build on, and the two
 * directory helpers add or strip a single trailing separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Proto.Core.Utilities
{
    public class PathOperator
    {
        /// <summary>
        /// On Windows both entries are the backslash; elsewhere the platform's forward slash is
        /// added, so paths split on either character.
        /// </summary>
        private static readonly char[] Separators = { '\\', Path.DirectorySeparatorChar };

        /// <summary>
        /// Example: GetName("c:\\windows\\hui.exe") == "hui.exe"
        /// </summary>
        public static string GetName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            var lastSlash = path.LastIndexOfAny(Separators);

            // A trailing separator is skipped and the name is taken between the separator before
            // it and the end. For "c:\dir\", lastSlash is 6, the search from index 5 finds 2, and
            // Substring(3, 3) gives "dir".
            if (lastSlash == path.Length - 1)
            {
                // Last char is a backslash, so just ignore it and retry. 
                var lastSlashSecond = path.Length < 2 ? -1 : path.LastIndexOfAny(Separators, path.Length - 2, path.Length - 1);
                // With no earlier separator, the name is everything before the trailing one, so
                // "c:\" gives "c:" and a lone separator gives an empty string.
                if (lastSlashSecond == -1)
                    return path.Substring(0, lastSlash);
                else
                    return path.Substring(lastSlashSecond + 1, path.Length - lastSlashSecond - 2);
            }
            else
            {
                // A path with no separator is already a bare name and is returned whole.
                if (lastSlash == -1)
                    return path;
                else
                    return path.Substring(lastSlash + 1);
            }

        }

        public static string GetParentDirName(string path)
        {
            // Empty segments are dropped, so "c:\a\b\" splits into c:, a and b, and the result is
            // "a". A single-segment path gives an empty string.
            var arr = path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (arr.Length > 1)
                return arr[arr.Length - 2];
            else
                return String.Empty;
        }

        public static string GetExtension(string path)
        {
            // A path ending in a separator is treated as a directory, which has no extension.
            if (path.EndsWith("\\") || path.EndsWith(Path.DirectorySeparatorChar.ToString())) return String.Empty;

            var name = GetName(path);
            // The last dot wins, so "a.tar.gz" gives "gz", and a dotfile such as ".bashrc" gives
            // "bashrc".
            var index = name.LastIndexOf('.');
            if (index != -1)
                return name.Substring(index + 1);
            return "";
        }

        public static string GetParentDirPath(string path)
        {
            if (path == null) return "";
            // A leading double backslash marks a UNC path, whose prefix must be rebuilt because
            // splitting discards it.
            var is_unc = path.StartsWith("\\\\");
            // A single leading separator that is not UNC is a Unix-style root and is kept, so
            // "/usr/bin" gives "/usr/".
            var root = path.StartsWith(Path.DirectorySeparatorChar.ToString()) && !is_unc ? Path.DirectorySeparatorChar.ToString() : "";
            var arr = path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            var sep = Path.DirectorySeparatorChar.ToString();
            // The result always ends in a separator. For example, "\\srv\share\f" gives
            // "\\srv\share\", while a one-segment path such as "c:\" gives only its prefix, here
            // empty.
            if (arr.Length > 1)
                return (is_unc ? sep + sep : root) + String.Join(sep, arr, 0, arr.Length - 1) + sep;
            else
                return (is_unc ? sep + sep : root) + "";
        }

        public static string GetNameWithoutExtension(string path)
        {
            var name = GetName(path);
            var index = name.LastIndexOf('.');
            // The cut is at the last dot, so "a.tar.gz" becomes "a.tar" and ".bashrc" becomes an
            // empty string.
            if (index != -1)
                name = name.Remove(index);
            return name;
        }

        /// <summary>
        /// Returns a path with correct, natural Path.DirectorySeparatorChar
        /// </summary>
        /// <param name="path">Any path</param>
        /// <returns></returns>
        public static string NormalizePath(string path)
        {
            if (path == null) 
                return path;
            // Both slash kinds are mapped to the platform separator, so mixed input such as
            // "a/b\c" comes out uniform.
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Guarantees that path ends with Path.DirectorySeparatorChar
        /// </summary>
        /// <param name="path">A directory path</param>
        /// <returns></returns>
        public static string ToProtoDirPath(string path)
        {
            // Null passes through unchanged, and a path already ending in the separator is not
            // given a second one.
            if (path != null)
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    path += Path.DirectorySeparatorChar;

            return path;
        }

        /// <summary>
        /// Removes the ending Path.DirectorySeparatorChar of a directory path
        /// </summary>
        /// <param name="path">A directory path</param>
        /// <returns></returns>
        public static string ToSystemDirPath(string path)
        {
            if (path != null)
                if (path.Length > 3)
                    if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        path = path.Substring(0, path.Length - 1);

            return path;
        }
    }
}
