/*
 * Searches for files whose full text matches a regular expression, either walking given
 * directories recursively or filtering an earlier result list, and counts each hit in files.
 */
using System.IO;
using Proto.libs.FileSearcher;
using Proto.Core.Controls;
using System.Text.RegularExpressions;

namespace Proto.Plugins.FileSearch
{
	public class RegexInFiles : ISearchForFile
	{
		public string Name {
			get {
				return "Regex in files";
			}
		}

		public string PromptText {
			get {
				return "Regex search IN files";

			}
		}

		public void Search (string[] paths, string pattern, ref int files, ref int directories, ElementList list)
		{
			// The pattern is compiled once per search; an invalid pattern throws before any file
			// is read.
			Regex r = new Regex (pattern);
			FileSearcher search = FileSearcher.Create ();
			foreach (var path in paths) {
				// A path naming an existing file is tested directly; any other path is walked
				// recursively through FileSearcher.
				if (File.Exists (path)) {
					Evaluate (ref files, list, r, path);
				} else {
					foreach (var s in search.GetAll(path, "*", SearchOption.AllDirectories)) {
						Evaluate (ref files, list, r, s);
					}
				}
				
			}
		}

		private static void Evaluate (ref int files, ElementList list, Regex r, string s)
		{
			// Reads the whole file and skips it silently if it cannot be read. Each match is added
			// under the list's SyncObject lock and then counted; directories is never changed.
			if (File.Exists (s)) {
				try {
					string text = File.ReadAllText (s);
					if (r.IsMatch (text)) {
						lock (list.SyncObject) {
							list.AddElement (new ListElement (s, ListElementType.File));
						}
						files++;
						
					}
				} catch {
				}
				
			}
		}

		public void SearchInSearch (ListElement[] items, string pattern, ref int files, ref int directories,
		                            ElementList outputList)
		{
			Regex r = new Regex (pattern);
			foreach (var i in items) {
				// Only file entries of the earlier results are re-tested, with the new pattern.
				if (i.Type == ListElementType.File) {
					Evaluate (ref files, outputList, r, i.Path);
				}
			}
		}
	}
}
