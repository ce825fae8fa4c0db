/*
 * Finds files and directories whose names match a case-insensitive regular expression, either by
 * walking the given paths or by filtering an earlier result. Both entry points build one Regex and
 * send each candidate path through Evaluate. Evaluate adds each match to the shared ElementList
 * under that list's SyncObject lock. It also bumps the caller's file or directory counter, which
 * is passed by ref so the totals add up across calls.
 */
using System.IO;
using System.Text.RegularExpressions;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.libs.FileSearcher;

namespace Proto.Plugins.FileSearch
{
	public class RegexSearch : ISearchForFile
    {
        public string Name { get { return "RegexSearch"; } }
        public string PromptText { get { return "Regex search by file name"; } }

        /// <summary>
        /// A path that exists as a file is tested on its own. Any other path goes to the searcher,
        /// which lists entries beneath it with pattern "*" at all depths, and each of those entries
        /// is tested.
        /// </summary>
        public void Search(string[] paths, string pattern, ref int files, ref int directories, ElementList list)
        {
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            var searcher = FileSearcher.Create(); 
            foreach (string path in paths)
            {
                if (File.Exists(path))                
                {
                    Evaluate(ref files, ref directories, list, regex, path);
                }
                else
                {                    
                    foreach (string p in searcher.GetAll(path, "*", SearchOption.AllDirectories))
                    {
                        Evaluate(ref files, ref directories, list, regex, p);
                    }
                }
            }
        }

        private static void Evaluate(ref int files, ref int directories, ElementList outputList, Regex patther, string path)
        {
            // Only the name returned by PathOperator.GetName is matched, not the full path.
            // Entries whose DriveElement type is neither File nor Directory are skipped and not
            // counted.
            if (patther.IsMatch(PathOperator.GetName(path).ToLower()))
            {
                var e = new DriveElement(path);                            
                if (e.Type == ElementType.File)
                {
                    lock (outputList.SyncObject)
                    {
                        outputList.AddElement(new ListElement(path, ListElementType.File));
                    }
                    files++;
                }
                else if (e.Type == ElementType.Directory)
                {
                    lock (outputList.SyncObject)
                    {
                        outputList.AddElement(new ListElement(path, ListElementType.Directory));
                    }
                    directories++;
                }
            }
        }

        /// <summary>
        /// Re-filters a previous result with a new pattern. Each item's path is tested again, so
        /// the output and both counters end up holding only the items that match this pattern too.
        /// </summary>
        public void SearchInSearch(ListElement[] items, string pattern, ref int files, ref int directories, ElementList outputList)
        {
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            foreach (var item in items)
            {
                Evaluate(ref files, ref directories, outputList, regex, item.Path);
            }
        }
    }
}
