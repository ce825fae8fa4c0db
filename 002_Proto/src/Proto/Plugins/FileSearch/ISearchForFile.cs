using Proto.Core.Controls;

namespace Proto.Plugins.FileSearch
{
    /// <summary>
    /// ISearchForFile implements the search methods for the file search plugin
    /// </summary>
    public interface ISearchForFile
    {
        /// <summary>
        /// Showable name of the implementation
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Prompt Text which appears in the File Search textbox
        /// </summary>
        string PromptText{ get; }

        /// <summary>
        /// Search various paths using the specified pattern
        /// </summary>
        /// <param name="paths">Paths to search</param>
        /// <param name="pattern">Pattern to match in each search result</param>
        /// <param name="files">Number of files found for use in updating status information</param>
        /// <param name="directories">Number of directories found for use in updating status information</param>
        /// <param name="outputList">An outputList where search results should be appended</param>
        void Search(string[] paths, string pattern, ref int files, ref int directories, ElementList outputList);

        /// <summary>
        /// Search a result set using the specified pattern (not an additional path)
        /// </summary>
        /// <param name="items">Result set from a previous search</param>
        /// <param name="pattern">Pattern to match in each result element</param>
        /// <param name="files">Number of files found for use in updating status information</param>
        /// <param name="directories">Number of directories found for use in updating status information</param>
        /// <param name="outputList">An outputList where search results should be appended</param>
        void SearchInSearch(ListElement[] items, string pattern, ref int files, ref int directories, ElementList outputList);
    }
}
