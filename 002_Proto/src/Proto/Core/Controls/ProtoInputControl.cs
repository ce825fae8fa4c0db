using System.Drawing;
using Proto.Core.Utilities;

namespace Proto.Core.Controls
{
    /// <summary>
    /// One line of editable text with a caret, as a prompt's value or a form field.
    /// </summary>
    public class ProtoInputControl : ProtoControl
    {
        private class Line : CommandLine
        {
            public int CursorPos { get { return cursorPos; } }
        }

        private readonly Line line = new Line();

        public new string Text
        {
            get { return line.Text; }
            set { line.Text = value ?? ""; base.Text = line.Text; CurPos = line.CursorPos; }
        }

        public int CurPos { get; private set; }

        public ProtoInputControl() : base(Point.Empty, "promptValue", "foreground")
        {
        }

        public ProtoInputControl(Point location, string fontName, string fgColor) : base(location, fontName, fgColor)
        {
        }

        public override bool ProcessKey(ProtoKey key)
        {
            if (!line.ProcessKey(key))
                return false;
            base.Text = line.Text;
            CurPos = line.CursorPos;
            return true;
        }

        public override void Draw(Graphics g, Point p)
        {
            if (!Visible)
                return;
            string color = Focused ? "highlighted" : ColorName;
            GuiManager.Layout.DrawLabel(g, Text, FontName, color, "background", p.X, p.Y);
            if (Focused && GuiManager.PromptTickVisible)
                GuiManager.Layout.DrawLabel(g, "_".PadLeft(CurPos + 1), FontName, color, p.X, p.Y);
        }
    }
}
