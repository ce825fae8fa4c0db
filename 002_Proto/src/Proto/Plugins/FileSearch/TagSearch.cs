/*
 * Finds music files whose tags contain a search pattern and adds them to a shared result list.
 * Search walks each given path. An existing file is checked directly; any other path has every
 * file beneath it enumerated. SearchInSearch re-filters the file entries of an earlier result
 * instead. Both paths go through Evaluate, which asks CheckIfItFits to read the tags with TagLib#;
 * on a match it adds the element under the list's SyncObject lock and increments the file counter.
 */
using System;
using System.Linq;
using System.IO;
using Proto.libs.FileSearcher;
using Proto.Core.Controls;
using System.Threading;

namespace Proto.Plugins.FileSearch
{
    class TagSearch : ISearchForFile
    {
        public string Name
        {
            get { return "Search music tags"; }
        }

        public string PromptText
        {
            get { return "Search music tags (artist/album/title)"; }
        }

        public void Search(string[] paths, string pattern, ref int files, ref int directories,
            Core.Controls.ElementList list)
        {
            FileSearcher fileSearcher = FileSearcher.Create();
            foreach (var item in paths)
            {
                if (File.Exists(item))
                {
                    Evaluate(pattern, ref files, list, item);
                }
                else
                {
                    // Any path that is not an existing file is treated as a directory and searched
                    // recursively with a match-all pattern.
                    var filesInDir = fileSearcher.GetFiles(item, "*", SearchOption.AllDirectories);
                    foreach (var file in filesInDir)
                    {
                        Evaluate(pattern, ref files, list, file);
                    }
                }
            }
        }

        private void Evaluate(string pattern, ref int files, ElementList list, string s)
        {
            try
            {
                if (CheckIfItFits(s, pattern))
                {
                    // Locking on the list's SyncObject lets several searches add to the same
                    // ElementList.
                    lock (list.SyncObject)
                    {
                        list.AddElement(new ListElement(s, ListElementType.File));
                    }

                    files++;
                }
            }
            catch { }
        }

        public void SearchInSearch(ListElement[] items, string pattern, ref int files, ref int directories, Proto.Core.Controls.ElementList outputList)
        {
            foreach (var item in items)
            {
                // Directory entries from the earlier result are skipped; only files can carry
                // tags.
                if (item.Type == ListElementType.File)
                {
                    Evaluate(pattern, ref files, outputList, item.Path);
                }
            }
        }

        /// <summary>
        /// Matches album, title or any album artist by substring, both sides lowered. Files TagLib#
        /// cannot open give false.
        /// </summary>
        private bool CheckIfItFits(string file, string pattern)
        {
            try
            {
                pattern = pattern.ToLower();
                var musicFile = TagLib.File.Create(file);
                var tag = musicFile.Tag;
                if ((tag.Album ?? "").ToLower().Contains(pattern)
                    || (tag.Title ?? "").ToLower().Contains(pattern)
                    || tag.AlbumArtists.Any(a => a != null && a.ToLower().Contains(pattern)))
                    return true;
            }
            catch { }

            return false;
        }
    }
}
