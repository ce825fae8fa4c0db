using System.Windows.Forms;

namespace Proto.Core.Utilities
{
    public static class KeyboardHelper
    {
        /// <summary>
        /// The character a key code with its modifiers types: letters in the case shift gives, digits,
        /// space; "" for a key with no character of its own.
        /// </summary>
        public static string CodeToString(int code)
        {
            Keys keyData = (Keys)code;
            Keys key = keyData & Keys.KeyCode;
            bool shift = (keyData & Keys.Shift) == Keys.Shift;

            if (key >= Keys.A && key <= Keys.Z)
            {
                string letter = key.ToString();
                return shift ? letter : letter.ToLower();
            }
            if (key >= Keys.D0 && key <= Keys.D9 && !shift)
                return ((char)('0' + (key - Keys.D0))).ToString();
            if (key == Keys.Space)
                return " ";
            return "";
        }
    }
}
