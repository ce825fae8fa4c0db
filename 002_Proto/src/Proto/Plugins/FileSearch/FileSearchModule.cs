using System;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Plugins.FileManager;

namespace Proto.Plugins.FileSearch
{
    /// <summary>
    /// Search tabs opened from the file manager (ctrl F, ctrl shift F, alt F) and from search results;
    /// SearchView is a FileView, so the file manager's keys apply to the hits.
    /// </summary>
    public class FileSearchModule : FileModule
    {
        public override string Name
        {
            get { return "FileSearch"; }
        }

        public override Type TabType
        {
            get { return typeof(SearchView); }
        }

        public override bool HasSettings
        {
            get { return false; }
        }

        public void FindInDir(Message m)
        {
            (Engine.CreateNewTab(Name) as SearchView).SearchIn(m.Parameters as string[]);
        }

        public void FindInDirWithRegex(Message m)
        {
            (Engine.CreateNewTab(Name) as SearchView).SearchWithRegexIn(m.Parameters as string[]);
        }

        public void FindInFiles(Message m)
        {
            (Engine.CreateNewTab(Name) as SearchView).SearchInsideFiles(m.Parameters as string[]);
        }

        public void FindInSearch(Message m)
        {
            (Engine.CreateNewTab(Name) as SearchView).SearchInSearch(m.Parameters as ListElement[]);
        }
    }
}
