using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Utilities;

namespace Proto.Core.Controls
{
    /// <summary>
    /// Multi-line text editing: typed characters and Return go in at the end, Back removes the last one.
    /// </summary>
    public class TextBox : ProtoControl
    {
        public TextBox() : this(Point.Empty, "foreground")
        {
        }

        public TextBox(Point location, string fgColor) : base(location, "monospaced", fgColor)
        {
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (key.Key == Keys.Return)
                Text += Environment.NewLine;
            else if (key.Key == Keys.Back)
                Text = key.Ctrl || Text.Length == 0 ? "" : Text.EndsWith(Environment.NewLine) ? Text.Substring(0, Text.Length - Environment.NewLine.Length) : Text.Substring(0, Text.Length - 1);
            else if (!key.Ctrl && !key.Alt && key.Character != '\0' && !char.IsControl(key.Character))
                Text += key.Character;
            else
                return false;
            return true;
        }

        public override void Draw(Graphics g, Point p)
        {
            if (!Visible)
                return;
            string[] lines = (Text ?? "").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Font font = GuiManager.Theme.Fonts[FontName];
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i] + (i == lines.Length - 1 && Focused && GuiManager.PromptTickVisible ? "_" : "");
                GuiManager.Layout.DrawLabel(g, line, FontName, Focused ? "highlighted" : ColorName, p.X, p.Y + i * font.Height);
            }
        }
    }
}
