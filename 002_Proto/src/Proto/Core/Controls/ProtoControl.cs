using System.Drawing;
using Proto.Core.Utilities;

namespace Proto.Core.Controls
{
    /// <summary>
    /// A text drawn with a theme font and colour at a location; base of the prompt and list controls.
    /// </summary>
    public class ProtoControl
    {
        public string Text { get; set; }
        public object Tag { get; set; }
        public bool Focused { get; set; }
        public bool Visible { get; set; }
        public Point Location { get; set; }
        public string FontName { get; set; }
        public string ColorName { get; set; }

        public virtual int Height
        {
            get { return GuiManager.Layout.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, GuiManager.Theme.Fonts[FontName]).Height; }
        }

        public virtual int Width
        {
            get { return string.IsNullOrEmpty(Text) ? 0 : GuiManager.Layout.MeasureText(Text, GuiManager.Theme.Fonts[FontName]).Width; }
        }

        public ProtoControl() : this(Point.Empty, "file", "foreground")
        {
        }

        public ProtoControl(Point location, string fontName, string fgColor)
        {
            Text = "";
            Visible = true;
            Location = location;
            FontName = fontName;
            ColorName = fgColor;
        }

        public virtual bool ProcessKey(ProtoKey key)
        {
            return false;
        }

        public void Draw(Graphics g)
        {
            Draw(g, Location);
        }

        public virtual void Draw(Graphics g, Point p)
        {
            if (!Visible)
                return;
            GuiManager.Layout.DrawLabel(g, Text, FontName, Focused ? "highlighted" : ColorName, "background", p.X, p.Y);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
