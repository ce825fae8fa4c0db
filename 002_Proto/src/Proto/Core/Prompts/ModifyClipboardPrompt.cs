/*
 * Lets the user edit clipboard text in a prompt. The text box is filled from the clipboard when
 * the prompt opens, Ctrl+L reloads it and Ctrl+S writes the edited text back, each reporting
 * through Engine.Message.
 */
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using TextBox = Proto.Core.Controls.TextBox;

namespace Proto.Core.Prompts
{
    internal class ModifyClipboardPrompt : Prompt
    {
        public ModifyClipboardPrompt(Tab v) : base(v)
        {
            textBox = new TextBox();
            LoadClipboardContent();

            FocusControl(textBox);
        }

        /// <summary>
        /// The base prompt sees each key first, then the two shortcuts. Any other key is typed into
        /// the text box, and the method reports the key as handled only for Return or when a second
        /// base call accepts it.
        /// </summary>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
            {
                return true;
            }

            if(key.ToString() == "ctrl L")
            {
                return LoadClipboardContent();
            }
            if(key.ToString() == "ctrl S")
            {
                return SaveContentToClipboard();
            }
            textBox.ProcessKey(key);

            return key.Key == Keys.Return || base.ProcessKey(key);
        }

        private bool SaveContentToClipboard()
        {
            Engine.OS.ClipboardSetText(textBox.Text);
            Engine.Message = "Content saved to clipboard";

            return true;
        }

        private bool LoadClipboardContent()
        {
            textBox.Text = Clipboard.GetText();
            Engine.Message = "Clipboard content loaded";

            return true; 
        }

        private TextBox textBox;

        public override void DrawView(Graphics g)
        {
            textBox.Draw(g, new Point(40, (40)));

        }
    }
}
