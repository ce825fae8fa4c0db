using System;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileSearch
{
    /// <summary>
    /// Asks what to search for; Up/Down change the search engine, whose prompt text is shown.
    /// </summary>
    internal class SearchPrompt : Prompt
    {
        public ISearchForFile SearchEngine { get; private set; }

        public SearchPrompt(Tab owner, ISearchForFile engine, Action<IPrompt> onOk, Action<IPrompt> onCancel)
            : base(owner, engine.PromptText, "", onOk, onCancel)
        {
            SearchEngine = engine;
            TextInBackground = "search";
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (key.Key == Keys.Up || key.Key == Keys.Down)
            {
                int count = SearchView.Plugins.Count;
                int index = SearchView.Plugins.IndexOf(SearchEngine) + (key.Key == Keys.Down ? 1 : -1);
                SearchEngine = SearchView.Plugins[(index + count) % count];
                PromptMessage = SearchEngine.PromptText;
                return true;
            }
            return base.ProcessKey(key);
        }
    }
}
