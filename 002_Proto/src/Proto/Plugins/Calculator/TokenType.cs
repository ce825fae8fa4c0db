/*
 * Names the calculator token kinds: parentheses, values, functions, operands, constants and dates.
 */
using System.Windows.Forms;

using Proto.Core.Utilities;
using Proto.Core;

namespace Proto.Plugins.Calculator
{
    public enum TokenType
    {
        None,
        LeftParanthesis,
        RightParanthesis,
        Val,
        Function,
        Operand,
        Constant,
        Date
    };
}
