using System.Drawing;
using System.Windows.Forms;
using System.IO;

using Proto.Core.Utilities;
using Proto.Core.OS;

namespace Proto.Core.Controls
{
    public enum ListElementType
    {
        File,
        Directory,
        Drive = 3
    }
    public enum SelectionMode
    {
        None,
        Highlighted,
        Selected
    }
    public enum ProtoSortOrder { Ascending, Descending }
    public enum ProtoFilterType { MatchAny, MatchFirst, MatchAll }

    public enum ProtoSortType
    {
        /// <summary>
        /// Sort files by name.
        /// </summary>
        FileName,
        /// <summary>
        /// Sort files by extension.
        /// </summary>
        Extension,
        /// <summary>
        /// Sort files by last modification date.
        /// </summary>
        ModificationDate,
        /// <summary>
        /// Sort files by creation date.
        /// </summary>
        CreateDate,
        /// <summary>
        /// Sort files by last access date.
        /// </summary>
        LastAccessDate,
        /// <summary>
        /// Sort files by file size in bytes.
        /// </summary>
        Size
    }
}
