/*
 * Defines the base drawing contract that every theme layout implements, and turns the theme's
 * font, brush and pen names into real objects before passing them on. Each DrawLabel overload ends
 * in one of the two abstract DrawLabel methods, so a subclass only has to implement those two to
 * get all the label variants. FlashMessage starts a timer that changes colorFactor over a short
 * pulse and asks the main window to repaint on each tick. Each read of InfoBrush turns the current
 * colorFactor into a lighter info color. LoadLayout maps a layout name to a concrete theme class.
 */
using System.Drawing;
using System.Windows.Forms;
using Proto.Core.Controls;
using Proto.Core.Drawing;
using System.Timers;
using Proto.Core.Utilities;

namespace Proto.Core
{
	public abstract class Layout
	{
		/// <summary>
		/// Timer for the current flash pulse; it is replaced each time FlashMessage is called.
		/// </summary>
		private System.Timers.Timer t;
		/// <summary>
		/// Extra luminosity for the info text, in percent; the pulse moves it between 0 and 50.
		/// </summary>
		private int colorFactor;
		/// <summary>
		/// One brush reused across reads of InfoBrush, so a new one is not made on every paint.
		/// </summary>
		private SolidBrush infoBrush;

		public abstract void DrawBackground(Graphics g);
		public abstract void DrawTabs(Graphics g, string[] names, int selectedTab);
		public abstract void DrawStar(Graphics g, Brush brush, int startX, int startY, int radius, int numberOfPoints, double innerIndent);
		public abstract void DrawProtoListElement(Graphics g, ElementList list, ListElement element, bool selected, bool highlighted, int x, int y, bool truncated);
		public abstract void DrawInfoMessages(Graphics g, string message1, string message2);
		public abstract void DrawThreadIcon(Graphics g, int threadNum, Job job);
		public abstract void DrawLabel(Graphics g, string text, Font font, Brush fg, TextAlign align, Rectangle destRect);
		public abstract void DrawLabel(Graphics g, string text, Font font, Brush brush, int x, int y, TextAlign align);
		public abstract Size MeasureText(string text, Font font);
		public abstract void DrawArrow(Graphics g, int x, int y, Color color, Direction direction);
		public abstract Size GetArrowSize();
		public abstract void DrawCommandLine(Graphics g, string line, int cursorPos);
		public abstract void DrawProtoListElementArrows(Graphics g, bool moreOnRight);
		public abstract void PostProcessing(Graphics g);
		public abstract void DrawThreadControls(Graphics g, int threadNum, Job job);

		/// <summary>
		/// Rebuilds the color on every read from the theme's "infoMessageFg" brush, which must be a
		/// SolidBrush for the cast to work, and applies the current flash offset.
		/// </summary>
		public virtual Brush InfoBrush {
			get {
				HSLColor color = new HSLColor(((SolidBrush)GuiManager.Theme.Brushes["infoMessageFg"]).Color);
				// At the pulse peak (colorFactor 50) this adds 0.5 * 240 = 120 to the luminosity;
				// at rest it adds 0.
				color.Luminosity += (colorFactor / 100.0) * 240.0;
				if (infoBrush == null) {
					infoBrush = new SolidBrush(color);
				}
				else {
					infoBrush.Color = color;
				}

				return infoBrush;
			}
		}
		
		public Layout()
		{
			colorFactor = 0;
		}

		/// <summary>
		/// Uses the current clip bounds as the drawing area, truncated to whole pixels.
		/// </summary>
		protected virtual Rectangle GetClientRect(Graphics g)
		{
			RectangleF clipBounds = g.ClipBounds;
			return new Rectangle((int)clipBounds.X, (int)g.ClipBounds.Y, (int)g.ClipBounds.Width, (int)g.ClipBounds.Height);
		}

		public virtual void DrawLabel(Graphics g, string text, Font f, Brush fg, Brush bg, Point p)
		{
			DrawLabel(g, text, f, fg, bg, p.X, p.Y);
		}

		public virtual void DrawLabel(Graphics g, string text, Font font, Brush brush, int x, int y)
		{
			DrawLabel(g, text, font, brush, x, y, TextAlign.Left);
		}

		/// <summary>
		/// Draws the background brush one pixel down and right first, then the foreground on top,
		/// which gives a drop shadow.
		/// </summary>
		public virtual void DrawLabel(Graphics g, string text, Font font, Brush fg, Brush bg, int x, int y, TextAlign align)
		{
			DrawLabel(g, text, font, bg, x + 1, y + 1, align);
			DrawLabel(g, text, font, fg, x, y, align);
		}

		/// <summary>
		/// Same shadow effect as above, but the fonts and brushes are looked up by theme key and
		/// the text goes inside a rectangle.
		/// </summary>
		public virtual void DrawLabel(Graphics g, string text, string fontName, string fgBrushName, string bgBrushName, TextAlign align, Rectangle destRect)
		{
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[bgBrushName], align, new Rectangle(destRect.X + 1, destRect.Y + 1, destRect.Width, destRect.Height));
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[fgBrushName], align, destRect);
		}

		public virtual void DrawLabel(Graphics g, string text, Font font, Brush fg, Brush bg, int x, int y)
		{
			DrawLabel(g, text, font, fg, bg, x, y, TextAlign.Left);
		}

		public virtual void DrawLabel(Graphics g, string text, string fontName, string fgBrushName, int x, int y)
		{
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[fgBrushName], x, y, TextAlign.Left);
		}

		public virtual void DrawLabel(Graphics g, string text, string fontName, string fgBrushName, int x, int y, TextAlign align)
		{
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[fgBrushName], x, y, align);
		}

		public virtual void DrawLabel(Graphics g, string text, string fontName, string fgBrushName, string bgBrushName, int x, int y, TextAlign align)
		{
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[fgBrushName], GuiManager.Theme.Brushes[bgBrushName], x, y, align);
		}

		public virtual void DrawLabel(Graphics g, string text, string fontName, string fgBrushName, string bgBrushName, int x, int y)
		{
			DrawLabel(g, text, GuiManager.Theme.Fonts[fontName], GuiManager.Theme.Brushes[fgBrushName], GuiManager.Theme.Brushes[bgBrushName], x, y);
		}

		/// <summary>
		/// Stops and throws away any pulse still running, so calling this again restarts the flash
		/// from zero.
		/// </summary>
		public void FlashMessage()
		{
			if (t != null) {
				t.Stop();
				t.Dispose();
				t = null;
			}

			int direction = 1;
			colorFactor = 0;

			t = new System.Timers.Timer();
			t.Interval = 17;
			// Runs every 17 ms. From 0 it climbs 10 per tick to 50, flips direction, then falls
			// back to 0, where it stops: about ten ticks in total.
			t.Elapsed += (object sender, ElapsedEventArgs e) =>
			{
				if (colorFactor >= 0) {
					colorFactor += (10 * direction);
				}
				else {
					colorFactor -= (5 * direction);
				}

				// Reaching 50 reverses the step. Reaching 0 or less resets everything and ends the
				// timer.
				if (colorFactor >= 50) {
					direction *= -1;
				}
				else if (colorFactor <= 0) {
					direction = 1;
					colorFactor = 0;
					t.Stop();
					t.Dispose();
				}

				// Each tick repaints the window so the next read of InfoBrush picks up the new
				// colorFactor.
				GuiManager.RefreshMainWindow();
			};
			t.Start();
		}

		public virtual void Unload()
		{
		}

		/// <summary>
		/// Any name not listed, including null, falls back to StandardLayout.
		/// </summary>
		public static Layout LoadLayout(string layoutName)
		{
			switch (layoutName) {
				case "StandardLayoutv2": return new Proto.Themes.StandardLayoutv2();
				case "StandardLayoutv3": return new Proto.Themes.StandardLayoutv3();
				case "StandardLayoutv4": return new Proto.Themes.StandardLayoutv4();
				case "BreezeLayout": return new Proto.Themes.BreezeLayout();
				case "MudLayout": return new Proto.Themes.MudLayout();
				default: return new Proto.Themes.StandardLayout();
			}
		}
	}
}
