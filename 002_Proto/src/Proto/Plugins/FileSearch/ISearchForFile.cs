using System.Collections.Generic;
using Proto.Core.Controls;

namespace Proto.Plugins.FileSearch
{
   internal interface ISearchForFile
   {
      string Name { get; }

      void Search(string[] paths, string filter, ref int fileCount, ref int dirCount, ListElementList elements);

      void SearchInSearch(ListElement[] items, string filter, ref int fileCount, ref int dirCount, ListElementList elements);

      void StopSearch();

      SortedDictionary<string, List<ListElement>> GetSearchResult();
   }
}
