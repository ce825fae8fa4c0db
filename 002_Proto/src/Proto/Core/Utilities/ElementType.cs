/*
 * Numbers element kinds from one: File 1, Directory 2, Drive 3.
 */
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using Proto.Core.Utilities;

namespace Proto.Core.Utilities
{
    public enum ElementType
    {
        File = 1,
        Directory,
        Drive
    }
}
