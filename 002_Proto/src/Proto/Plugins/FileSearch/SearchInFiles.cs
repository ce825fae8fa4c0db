using System;
using System.IO;
using Proto.libs.FileSearcher;
using Proto.Core.Controls;

namespace Proto.Plugins.FileSearch
{
	/// <summary>
	/// Finds the files whose text contains the pattern (case ignored).
	/// </summary>
	public class SearchInFiles : ISearchForFile
	{
		public string Name {
			get {
				return "Search in files";
			}
		}

		public string PromptText {
			get {
				return "Search text IN files";
			}
		}

		public void Search (string[] paths, string pattern, ref int files, ref int directories, ElementList list)
		{
			FileSearcher search = FileSearcher.Create ();
			foreach (var path in paths) {
				if (File.Exists (path)) {
					Evaluate (ref files, list, pattern, path);
				} else {
					foreach (var s in search.GetFiles(path, "*", SearchOption.AllDirectories)) {
						Evaluate (ref files, list, pattern, s);
					}
				}
			}
		}

		private static void Evaluate (ref int files, ElementList list, string pattern, string s)
		{
			try {
				string text = File.ReadAllText (s);
				if (text.IndexOf (pattern, StringComparison.OrdinalIgnoreCase) != -1) {
					lock (list.SyncObject) {
						list.AddElement (new ListElement (s, ListElementType.File));
					}
					files++;
				}
			} catch {
			}
		}

		public void SearchInSearch (ListElement[] items, string pattern, ref int files, ref int directories,
		                            ElementList outputList)
		{
			foreach (var i in items) {
				if (i.Type == ListElementType.File) {
					Evaluate (ref files, outputList, pattern, i.Path);
				}
			}
		}
	}
}
