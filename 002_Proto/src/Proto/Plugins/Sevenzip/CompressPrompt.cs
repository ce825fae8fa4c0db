/*
 * Asks for an archive file name in a single input box, which also serves as the password field,
 * switched by ctrl+P. FileName and Password hold whichever value isn't shown, and each switch
 * saves the visible text before loading the other value. Up and Down rotate the name's extension
 * through a fixed list of archive formats. On close, the visible text is saved to its matching
 * property before the base class closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Prompts;
using Proto.Core.Utilities;

namespace Proto.Plugins.Sevenzip
{
    class CompressPrompt : ProvideFileNamePrompt
    {
        private String[] formats;
        private bool enteringPassword;
        private string previousMessage;
        public string[] Paths;

        public String FileName
        {
            get;
            set;
        }
        public String Password { get; set; }
        public String DestinationDir { get; set; }

        public CompressPrompt(Tab t, String message, String defValue, Action<IPrompt> onOk, String[] paths, String destPath)
            : base(t, message, defValue, onOk, destPath, null)
        {
            // Cycling follows the order of this list and wraps at both ends.
            this.formats = ".7z/.zip/.gzip/.bzip2/.tar".Split('/');
            this.Paths = paths;
            this.DestinationDir = destPath;
            t.Message = "ctrl+p to set password";
            this.Password = "";
            FileName = defValue;
        }
        protected override void OnClose()
        {
            // Only the field on screen can be stale; the hidden one was saved on the last switch.
            if (!enteringPassword)
            {
                FileName = input.Text;
            }
            else
            {
                Password = input.Text;

            }

            base.OnClose();
        }

        public override bool ProcessKey(ProtoKey key)
        {
            // Extension cycling is disabled while the password is shown, so the password text is
            // never altered.
            if (key.Key == Keys.Up && !enteringPassword)
            {
                CycleThroughExtension(1);
            }
            else if (key.Key == Keys.Down && !enteringPassword)
            {
                CycleThroughExtension(-1);
            }
            else if (key.ToString()=="ctrl P")
            {
                if (!enteringPassword)
                {
                    // The current prompt text is kept so switching back restores it.
                    this.previousMessage = this.PromptMessage;
                    this.PromptMessage = "Enter password";
                    FileName = input.Text;
                    input.Text = Password;
                }
                else
                {
                    this.PromptMessage = previousMessage;
                    Password = input.Text;
                    input.Text = FileName;
                }

                enteringPassword = !enteringPassword;
                // the key switches fields; it types no "p"
                return true;
            }
            return base.ProcessKey(key);
        }

        /// <summary>
        /// Takes the first format the lowercased name ends with and moves by step, wrapping around.
        /// For example, "a.zip" with Down gives "a.7z", and ".tar" with Up wraps to ".7z". A name
        /// with no match is at index -1, so Up appends ".7z" and Down (-2, wrapped) appends ".tar".
        /// </summary>
        private void CycleThroughExtension(int step)
        {
            String val = Value.ToLower();
            int index = formats.ToList().FindIndex(ext => val.EndsWith(ext));
            int newIndex = index + step;
            if (newIndex >= formats.Length)
            {
                newIndex = 0;
            }
            if (newIndex < 0)
            {
                newIndex = formats.Length - 1;
            }

            if (index == -1)
            {
                Value = Value + formats[newIndex];
            }
            else
            {
                // Replace changes every occurrence of the old extension in the name, not only its
                // end.
                Value = Value.Replace(formats[index], formats[newIndex]);
            }
        }
    }

}
