using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System;
namespace Proto.Core.Utilities
{
    /// <summary>
    /// An abstraction that allows keyboard keys to be used without using
    /// KeyboardHelper methods. Supports all keys on a full sized keyboard
    /// as well as all the qwerty characters and modifiers.
    /// </summary>
    public class ProtoKey
    {
        #region Members
        // Modifier members
        private Boolean shift;
        private Boolean alt;
        private Boolean ctrl;
        private Boolean win;

        // Primary members
        private Keys key;
        private Char chr;
        #endregion
        #region Properties
        public Boolean Shift { get { return this.shift; } }
        public Boolean Alt { get { return this.alt; } }
        public Boolean Ctrl { get { return this.ctrl; } }
        public Boolean Win { get { return this.win; } }

        /// <summary>
        /// The key member is a windows forms Keys enumeration.
        /// </summary>
        public Keys Key { get { return this.key; } }

        /// <summary>
        /// The chr member is the character that this key corresponds to.
        /// Modifiers (unless they are alone) have a character of '\0'.
        /// </summary>
        public Char Character { get { return this.chr; } }
        #endregion
        #region Constructors & Destructors
        /// <overloads>Constructors</overloads>
        /// <summary>
        /// Creates a key frome a string, which can be much more useful.
        /// Additionally string values are used when keys are transmitted
        /// via xml.
        /// </summary>
        /// <param name="key">
        /// A string in the form "[modifiers] [key]" where [modifiers] is 
        /// a list of zero or more of 'shift', 'ctrl', 'alt', or 'win'
        /// seperadted by spaces. [key] is the character that should
        /// be pressed in combination with the modifiers.
        /// Example: "ctrl alt delete"
        /// Example: "alt shift win q"
        /// Example: "shift '"
        /// </param>
        public ProtoKey(String key)
        {
            String keyToProcess = key.ToLower();

            // Set modifiers
            if (keyToProcess.Contains("ctrl"))
                this.ctrl = true;

            if (keyToProcess.Contains("alt"))
                this.alt = true;

            if (keyToProcess.Contains("shift"))
                this.shift = true;

            if (keyToProcess.Contains("win"))
                this.win = true;

            // Remove modifiers to get alone character
            keyToProcess = keyToProcess.Replace("ctrl", "").Replace("alt", "").Replace("shift", "").Replace(" ", "").Replace("win", "");

            // The key passed must be non-modifier with combination of being the last
            // non-modifier character, or the only non-modifier character
            
            if (keyToProcess.Length > 1)
            {
                // a key name as ToString writes it ("Return", "F5", "OemPeriod")
                this.key = (Keys)Enum.Parse(typeof(Keys), keyToProcess, true);
                this.chr = keysToChar.ContainsKey(this.key) ? (Char)keysToChar[this.key] : '\0';
            }
            else
            {
                // nothing left: the key was the space character (" ", "ctrl  "), or there is none ("ctrl")
                this.chr = keyToProcess.Length > 0 ? keyToProcess[0] : (key.EndsWith(" ") ? ' ' : '\0');
                this.key = GetKeyFromChar(this.chr);
            }

            // Combine

            if (this.ctrl)
                this.key |= Keys.Control; // No left control because it causes keyboard hooks to become unhooked!!

            if (this.alt)
                this.key |= Keys.Alt;

            if (this.shift)
                this.key |= Keys.Shift;

            if (this.win)
                this.key |= Keys.LWin;
        }

        /// <summary>
        /// Create a key by using a standard key used by Windows Forms.
        /// </summary>
        /// <param name="key">A key from the Windows Forms KeyUp or KeyDown events</param>
        public ProtoKey(Keys key)
        {
            // Determine modifiers
            if ((key & Keys.Menu) != Keys.Menu || (key & Keys.Control) != Keys.Control || (key & Keys.Alt) != Keys.Alt)
            {
                this.ctrl = (key & Keys.Control) == Keys.Control;

                this.shift = (key & Keys.Shift) == Keys.Shift;

                this.alt = (key & Keys.Alt) == Keys.Alt;
            }

            this.key = key & ~Keys.Alt & ~Keys.Control & ~Keys.Shift;

            String typed = KeyboardHelper.CodeToString((Int32)key);

            // Set character from Keycode class
            if (typed.Length > 0)
            {
                this.chr = typed[0];
            }
            else
            {
                if (this.key.ToString().Length > 1)
                {
                    if (this.shift && keysToCharShifted.Contains(this.key))
                        this.chr = (Char)keysToCharShifted[this.key];
                    else if (keysToChar.ContainsKey(this.key))
                        this.chr = (Char)keysToChar[this.key];
                    else
                        this.chr = '\0';
                }
                else
                {
                    this.chr = this.key.ToString()[0];

                    if (!this.shift)
                        this.chr = Char.ToLower(this.chr);
                }
            }
        }

        /// <summary>
        /// Create a key from a character.
        /// Should only be used for key response.
        /// Because the key member is a member, it is facisle to check
        /// to see if the shift modifer is required.
        /// EG: If you wanted to use '$' as the key object, shift would be true,
        /// but you should could anyway use the '4' key with the shift modifier.
        /// </summary>
        /// <param name="c">The character the key should correspond to</param>
        public ProtoKey(Char c)
        {
            this.ctrl = false;
            this.shift = false;
            this.alt = false;
            this.key = ProtoKey.GetKeyFromChar(c);
            this.chr = c;
        }
        #endregion
        #region Static Methods
        private static Hashtable keysToChar = new Hashtable()
        {
            {Keys.Back, '\b'},
            {Keys.Divide, '/'},
            {Keys.D0, '0'},
            {Keys.D1, '1'},
            {Keys.D2, '2'},
            {Keys.D3, '3'},
            {Keys.D4, '4'},
            {Keys.D5, '5'},
            {Keys.D6, '6'},
            {Keys.D7, '7'},
            {Keys.D8, '8'},
            {Keys.D9, '9'},
            {Keys.Return, '\n'},
            {Keys.Multiply, '*'},
            {Keys.NumPad0, '0'},
            {Keys.NumPad1, '1'},
            {Keys.NumPad2, '2'},
            {Keys.NumPad3, '3'},
            {Keys.NumPad4, '4'},
            {Keys.NumPad5, '5'},
            {Keys.NumPad6, '6'},
            {Keys.NumPad7, '7'},
            {Keys.NumPad8, '8'},
            {Keys.NumPad9, '9'},
            {Keys.Oemcomma, ','},
            {Keys.OemMinus, '-'},
            {Keys.OemPeriod, '.'},
            {Keys.Oemplus, '='},
            {Keys.Space, ' '},
            {Keys.Tab, '\t'},
            {Keys.Add, '+'},
            {Keys.Decimal, '.'},
            {Keys.Subtract, '-'},
            {Keys.OemSemicolon, ';'},
            {Keys.OemQuestion, '/'},
            {Keys.Oemtilde, '`'},
            {Keys.OemOpenBrackets, '['},
            {Keys.OemPipe, '\\'},
            {Keys.OemCloseBrackets, ']'},
            {Keys.OemQuotes, '\''},
            {Keys.OemBackslash, '\\'}
        };

        private static Hashtable keysToCharShifted = new Hashtable()
        {
            {Keys.Divide, '/'},
            {Keys.D0, ')'},
            {Keys.D1, '!'},
            {Keys.D2, '@'},
            {Keys.D3, '#'},
            {Keys.D4, '$'},
            {Keys.D5, '%'},
            {Keys.D6, '^'},
            {Keys.D7, '&'},
            {Keys.D8, '*'},
            {Keys.D9, '('},
            {Keys.OemBackslash, '|'},
            {Keys.OemCloseBrackets, '}'},
            {Keys.Oemcomma, '<'},
            {Keys.OemMinus, '_'},
            {Keys.OemOpenBrackets, '{'},
            {Keys.OemPeriod, '>'},
            {Keys.OemPipe, '|'},
            {Keys.Oemplus, '+'},
            {Keys.OemQuestion, '?'},
            {Keys.OemSemicolon, ':'},
            {Keys.Oemtilde, '~'},
            {Keys.OemQuotes, '"'},
        };
        static ProtoKey()
        {
            Hashtable moreShiftedKeys = new Hashtable()
            {
                {Keys.OemSemicolon, ':'},
                {Keys.OemQuestion, '?'},
                {Keys.Oemtilde, '~'},
                {Keys.OemOpenBrackets, '{'},
                {Keys.OemPipe, '|'},
                {Keys.OemCloseBrackets, '}'},
                {Keys.OemQuotes, '"'},
                {Keys.OemBackslash, '|'}
            };
            foreach (Keys key in moreShiftedKeys.Keys)
            {
                if (!keysToCharShifted.Contains(key))
                    keysToCharShifted.Add(key, moreShiftedKeys[key]);
            }
        }
        /// <summary>
        /// Converts a character to a corresponding Windows Forms Key.
        /// Case insensitve.
        /// </summary>
        /// <param name="c">Character to be passed</param>
        /// <returns>
        /// A windows forms Key corresponding to the passed character,
        /// or Key.None if there was no corresponding key.
        /// </returns>
        public static Keys GetKeyFromChar(char c)
        {
            // Handle qwerty characters

            Dictionary<char, Keys> keys = new Dictionary<char, Keys>();

            // Convert character to lowercase
            c = Char.ToLower(c);

            // Add a mapping of qwerty characters to windows forms Keys
            keys.Add('q', Keys.Q);
            keys.Add('w', Keys.W);
            keys.Add('e', Keys.E);
            keys.Add('r', Keys.R);
            keys.Add('t', Keys.T);
            keys.Add('y', Keys.Y);
            keys.Add('u', Keys.U);
            keys.Add('i', Keys.I);
            keys.Add('o', Keys.O);
            keys.Add('p', Keys.P);
            keys.Add('[', Keys.OemOpenBrackets);
            keys.Add('{', Keys.OemOpenBrackets);
            keys.Add(']', Keys.OemCloseBrackets);
            keys.Add('}', Keys.OemCloseBrackets);
            keys.Add('a', Keys.A);
            keys.Add('s', Keys.S);
            keys.Add('d', Keys.D);
            keys.Add('f', Keys.F);
            keys.Add('g', Keys.G);
            keys.Add('h', Keys.H);
            keys.Add('j', Keys.J);
            keys.Add('k', Keys.K);
            keys.Add('l', Keys.L);
            keys.Add(';', Keys.OemSemicolon);
            keys.Add(':', Keys.OemSemicolon);
            keys.Add('\'', Keys.OemQuotes);
            keys.Add('"', Keys.OemQuotes);
            keys.Add('\\', Keys.OemBackslash);
            keys.Add('|', Keys.OemPipe);
            keys.Add('z', Keys.Z);
            keys.Add('x', Keys.X);
            keys.Add('c', Keys.C);
            keys.Add('v', Keys.V);
            keys.Add('b', Keys.B);
            keys.Add('n', Keys.N);
            keys.Add('m', Keys.M);
            keys.Add(',', Keys.Oemcomma);
            keys.Add('<', Keys.Oemcomma);
            keys.Add('.', Keys.OemPeriod);
            keys.Add('>', Keys.OemPeriod);
            keys.Add('/', Keys.OemQuestion);
            keys.Add('?', Keys.OemQuestion);
            keys.Add('`', Keys.Oemtilde);
            keys.Add('~', Keys.Oemtilde);
            keys.Add('1', Keys.D1);
            keys.Add('!', Keys.D1);
            keys.Add('2', Keys.D2);
            keys.Add('@', Keys.D2);
            keys.Add('3', Keys.D3);
            keys.Add('#', Keys.D3);
            keys.Add('4', Keys.D4);
            keys.Add('$', Keys.D4);
            keys.Add('5', Keys.D5);
            keys.Add('%', Keys.D5);
            keys.Add('6', Keys.D6);
            keys.Add('^', Keys.D6);
            keys.Add('7', Keys.D7);
            keys.Add('&', Keys.D7);
            keys.Add('8', Keys.D8);
            keys.Add('*', Keys.D8);
            keys.Add('9', Keys.D9);
            keys.Add('(', Keys.D9);
            keys.Add('0', Keys.D0);
            keys.Add(')', Keys.D0);
            keys.Add('-', Keys.OemMinus);
            keys.Add('_', Keys.OemMinus);
            keys.Add('=', Keys.Oemplus);
            keys.Add('+', Keys.Oemplus);
            keys.Add('\n', Keys.Return);
            keys.Add(' ', Keys.Space);
            keys.Add('\t', Keys.Tab);

            // Attempt to get key from provided character
            if (keys.ContainsKey(c))
                return keys[c];
            else
                return Keys.None;
            
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Returns a string representation of this ProtoKey object.
        /// Useful keys are serializable to and from xml.
        /// </summary>
        /// <returns>A string comprised of modifers and keys</returns>
        public override string ToString()
        {
            String str = "";

            // Append all the modifiers that have been pressed
            if (ctrl)
                str += "ctrl ";

            if (alt)
                str += "alt ";

            if (shift)
                str += "shift ";

            // Append the key from the key member, in case it is a number
            if (((key & Keys.KeyCode) >= Keys.D0) && ((key & Keys.KeyCode) <= Keys.D9))
            {
                str += (key & Keys.KeyCode).ToString()[1];
                return str;
            }

            // Return and Enter are one value, which Mono prints as "Enter"; key mappings name it "Return"
            if ((key & Keys.KeyCode) == Keys.Return)
                return str + "Return";

            // Otherwise just cast it to a string and append it
            str += (key & ~Keys.Alt & ~Keys.Control & ~Keys.Shift).ToString();

            // Return the string
            return str;
        }
        #endregion
    }
}
