using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Utilities;
using Point = System.Drawing.Point;

namespace Proto.Core.Controls
{
    public class CommandLine : IDisposable
    {
        protected Timer t;
        protected string blink;
        protected int cursorPos;
        protected char[] allowedChars;
        public ProtoKeyHandler KeyFilter;

        protected virtual string text { get; set; }
        protected virtual string visibleText
        {
            get
            {
                return String.Format(@"\:> {0}", text);
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                MoveCaretPosition(text.Length);
            }
        }

        public CommandLine()
        {
            cursorPos = 0;
            blink = "";
            text = "";
        }

        public CommandLine(char[] allowedChars)
            : this()
        {
            this.allowedChars = allowedChars;
        }

        public CommandLine(ProtoKeyHandler keyFilter)
            : this()
        {
            this.KeyFilter = keyFilter;
        }

        /// <summary>
        /// Draws the command line.
        /// </summary>
        /// <param name="g">The Graphics object to draw on.</param>
        public virtual void DrawCommandLine(Graphics g)
        {
            // length of text before the visible text
            int length = text.Length - visibleText.Length;

            // correct the cursor position
            int correctCursorPos = cursorPos - length;

            // draw it
            GuiManager.Layout.DrawCommandLine(g, visibleText, correctCursorPos);
        }

        /// <summary>
        /// Moves the cursor index
        /// </summary>
        /// <param name="difference">The amount of characters to shift it by</param>
        public virtual void MoveCaretPosition(int difference)
        {
            // if the value is outside of zero, set it to zero
            if (cursorPos + difference < 0)
            {
                cursorPos = 0;
                return;
            }

            // if it's longer than string, set it to str.Length
            if (cursorPos + difference > text.Length)
            {
                cursorPos = text.Length;
                return;
            }

            // all good, just move
            cursorPos += difference;
        }

        /// <summary>
        /// Inserts a string at the cursorposition, and moves it along with the cursor.
        /// </summary>
        /// <param name="s"></param>
        public virtual void InsertString(string s)
        {
            // if we're appenging to the end, then just use +=
            if (cursorPos == text.Length)
            {
                text += s;
            }
            else
            {
                text = text.Insert(cursorPos, s);
            }

            MoveCaretPosition(s.Length);
        }

        /// <summary>
        /// Processes the key input.
        /// </summary>
        /// <param name="key">The ProtoKey containing key information</param>
        /// <returns>False if command should not be eaten by the caller</returns>
        public virtual bool ProcessKey(ProtoKey key)
        {
            // execute filter
            if (KeyFilter != null && !KeyFilter(key))
            {
                return false;
            }

            // if allowed character file is specified, then ignore given key if character is not 
            // allowed (control keys still edit and move the caret)
            if (allowedChars != null && !Char.IsControl(key.Character))
            {
                if (key.Character.ToString().IndexOfAny(allowedChars) == -1)
                {
                    return false;
                }
            }

            // handle control chars
            switch (key.Key)
            {
                case Keys.Left:
                    MoveCaretPosition(-1);
                    break;

                case Keys.Right:
                    MoveCaretPosition(1);
                    break;

                case Keys.Back:

                    // remove all
                    if (key.Ctrl)
                    {
                        text = "";
                        cursorPos = 0;
                    }
                    else
                    {
                        if (text.Length > 0 && cursorPos > 0)
                        {
                            text = text.Remove(cursorPos - 1, 1);
                            MoveCaretPosition(-1);
                        }
                    }
                    break;

                case Keys.Delete:
                    if (cursorPos < text.Length)
                    {
                        text = text.Remove(cursorPos, 1);
                    }
                    break;

                case Keys.Home:
                    MoveCaretPosition(-text.Length);
                    break;

                case Keys.End:
                    MoveCaretPosition(text.Length);
                    break;

                default:
                    if (!Char.IsControl(key.Character))
                    {
                        InsertString(key.Character.ToString());
                    }
                    else
                        return false;

                    break;
            }

            return true;
        }

        public virtual void Dispose()
        {
            if (t != null)
                t.Dispose();
        }
    }
}
