using System;
using Proto.Plugins.Help;
using Proto.Core.Controls;
using System.Windows.Forms;
using Proto.Core.Utilities;
using System.Drawing;
using System.Runtime.Remoting.Messaging;

namespace Proto.Core
{
    /// <summary>
    /// Prompt utilization. Create and attach callback to receive the user input value.
    /// Prompts can be attached onto any type of view (tab).
    /// </summary>
    public class Prompt : IPrompt
    {
        /// <summary>
        /// Value of the prompt input
        /// </summary>
        public virtual string Value {
            get { return input.Text; }
            set
            {
                input.Text = value;
                RecalculateInputPosition();
            }
        }
        public int CurPos { get { return input.CurPos; } }
        /// <summary>
        /// Text displayed in prompt
        /// </summary>
        public string PromptMessage { get; protected set; }
        public string TextInBackground { get; set; }

        /// <summary>
        /// Object reference which is passed to a prompt during count and comes back during callback
        /// </summary>
        public object Tag { get; set; }

        #region Controls
        protected ProtoInputControl input;
        #endregion

        /// <summary>
        /// Creates prompt and attaches it to a tab, but doesn't attach any traps to it.
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        protected Prompt(Tab t) : base(t)
        {
            keyMappings["Enter"] = "Accept";
            keyMappings["Esc"] = "Cancel";
            keyMappings["ctrl C"] = "Copy";
            keyMappings["ctrl V"] = "Paste";
            keyMappings["ctrl Back"] = "ClearOnLeft";
        }

        /// <summary>
        /// Creates prompt and attaches it to a tab
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        /// <param name="defaultValue">Default value to appear in prompt field</param>
        /// <param name="onOk">Code to be run when done</param>
        public Prompt(Tab t, string promptText, string defaultValue, Action<IPrompt> onOk) : this(t)
        {
            input = new ProtoInputControl();
            input.Text = defaultValue;
            input.Focused = true;
            RecalculateInputPosition();
            PromptMessage = promptText;
            if (onOk != null) 
                this.onOk = onOk;
            exitStatus = DialogResult.OK;
        }

        /// <summary>
        /// Creates prompt and attaches it to a tab
        /// </summary>
        /// <param name="t">A tab to attach prompt to</param>
        /// <param name="defaultValue">Default value to appear in prompt field</param>
        /// <param name="onOk">Code to be run when done</param>
        /// <param name="onCancel">Code to be run when canceled</param>
        public Prompt(Tab t, string message, string defaultValue, Action<IPrompt> onOk, Action<IPrompt> onCancel) : this(t, message, defaultValue, onOk)
        {
            this.onCancel = onCancel;
        }

        /// <summary>
        /// Process key by iterating through controls until someone 
        /// consumes the keyboard event
        /// </summary>
        /// <param name="key">keyboard key modifiers and a key</param>
        /// <returns>true if any of the controls consumed the event, false otherwise</returns>
        public override bool ProcessKey(ProtoKey key)
        {
            if (base.ProcessKey(key))
                return true;
            switch (key.Key)
            {
                case Keys.Return:
                    Close();
                    return true;
                case Keys.Tab:
                    if (key.Shift)
                        FocusPrevControl();
                    else
                        FocusNextControl();
                    return true;
                case Keys.Escape:
                    exitStatus = DialogResult.Cancel;
                    Close();
                    return true;
            }
            if (input != null && input.ProcessKey(key))
            {
                RecalculateInputPosition();
                return true;
            }

            var processed = false;
            if(tabControls.Count > 0)
            {
                var ctrl = tabControls[focusedControlIndex];
                if(ctrl.Visible)
                    processed = ctrl.ProcessKey(key);
            }
            GuiManager.RefreshMainWindow();
            return processed;
        }

        private void RecalculateInputPosition()
        {
            var text = input.Text.Length == 0 ? " " : input.Text;
            var size = GuiManager.Layout.MeasureText(text, GuiManager.Theme.Fonts[input.FontName]);
            input.Location = new Point(centerOfWindow.X - size.Width / 2, centerOfWindow.Y + 2 * size.Height);
        }

        private static Font f;
        private static Brush fg;
        private static Brush bg;
        private static Point centerOfWindow;
        static Prompt()
        {
            f = new Font(GuiManager.Theme.Fonts["file"].FontFamily, 90, FontStyle.Regular);
            int alpha = 12;
            fg = new SolidBrush(Color.FromArgb(alpha, (GuiManager.Theme.Brushes["foreground"] as SolidBrush).Color));
            bg = new SolidBrush(Color.FromArgb(alpha/2, (GuiManager.Theme.Brushes["background"] as SolidBrush).Color));

            var rect = GuiManager.GetMainWindowRect();
            centerOfWindow = new Point(rect.Width / 2, rect.Height / 2 - 30);
        }

        public override void DrawView(Graphics g)
        {
            base.DrawView(g);
            GuiManager.Layout.DrawLabel(g, PromptMessage, "promptMessage", "foreground", centerOfWindow.X, centerOfWindow.Y, TextAlign.Center);

            if (input != null)
            {
                input.Draw(g);
            }
            GuiManager.Layout.DrawLabel(g, TextInBackground, f, fg, bg, 10, 0, TextAlign.Left);
        }
        protected override void OnClose()
        {
            base.OnClose();
            if (exitStatus == DialogResult.OK && onOk != null)
                onOk(this);
            else if (exitStatus == DialogResult.Cancel && onCancel != null)
                onCancel(this);
        }
    }
}
