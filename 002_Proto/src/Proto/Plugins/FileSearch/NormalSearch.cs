/*
 * Searches file and directory names with a wildcard pattern that is turned into a regular
 * expression. It either walks the given paths, recursing through directories, or filters an
 * earlier result list in SearchInSearch. Matches are added to the ElementList under its SyncObject
 * and counted through the ref files and directories counters.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using Proto.Core.Controls;
using Proto.Core.Utilities;

using Proto.Plugins.FileManager;
using Proto.libs.FileSearcher;

namespace Proto.Plugins.FileSearch
{
    public class NormalSearch : ISearchForFile
    {
        #region ISearchBehaviour Members
        public string Name
        {
            get { return "NormalSearch"; }
        }

        public string PromptText
        {
            get { return "Search with wildcards"; }
        }

        public void Search(string[] paths, string pattern, ref int files, ref int directories, ElementList list)
        {
            // Dots are escaped before '?' becomes '.', so only the dots from the pattern are
            // literal. Example: "*.txt" becomes ".*\.txt". The regex is not anchored, so it can
            // match anywhere in the name.
            pattern = pattern.Trim().ToLower();
            pattern =
                    pattern.Replace(".", "\\.")
                    .Replace('?', '.')
                    .Replace("*", ".*")
                    .Replace("+", "\\+");

            Regex r = new Regex(pattern);
            FileSearcher searcher = FileSearcher.Create();

            foreach (string path in paths)
            {
                // A path that is a file is tested directly; any other path is listed recursively.
                if (File.Exists(path) == true)
                {
                    Evaluate(ref files, ref directories, list, r, path);
                }
                else
                {
                    var entries = searcher.GetAll(path, "*", SearchOption.AllDirectories);

                    foreach (string p in entries)
                    {

                        Evaluate(ref files, ref directories, list, r, p);

                    }
                }

            }
        }

        /// <summary>
        /// Tests only the lowercased name, not the whole path. Elements that are neither a file nor
        /// a directory are skipped and not counted.
        /// </summary>
        private static void Evaluate(ref int files, ref int directories, ElementList list, Regex r, string s)
        {
            if (r.IsMatch(PathOperator.GetName(s).ToLower()) == true)
            {
                DriveElement elm = new DriveElement(s);
                if (elm.Type == ElementType.File)
                {
                    lock (list.SyncObject)
                    {
                        list.AddElement(new ListElement(s, ListElementType.File));
                    }

                    files++;
                    return;
                }
                else if (elm.Type == ElementType.Directory)
                {
                    lock (list.SyncObject)
                    {
                        list.AddElement(new ListElement(s, ListElementType.Directory));
                    }

                    directories++;
                }
            }
        }

        public void SearchInSearch(ListElement[] items, string pattern, ref int files, ref int directories, ElementList outputList)
        {
            pattern = pattern.Trim().ToLower();
            pattern =
                    pattern.Replace(".", "\\.")
                    .Replace('?', '.')
                    .Replace("*", ".*")
                    .Replace("+", "\\+");

            Regex r = new Regex(pattern);

            foreach (ListElement item in items)
            {
                Evaluate(ref files, ref directories, outputList, r, item.Path);
            }

        }

        #endregion
    }
}
