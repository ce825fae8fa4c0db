/*
 * Normal, regular-expression and in-files search modes, stored as uint values 0 to 2.
 */
using System.Windows.Forms;

using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.FileSearch
{
    internal enum SearchType : uint {
        Normal,
        Regex,
        InFiles
    }
}
