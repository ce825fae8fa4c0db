/*
 * Default theme layout that draws the window with fonts, brushes, pens and images looked up by key
 * in GuiManager.Theme. It draws the tab strip, list entries colored by state or file extension,
 * right-aligned hint and info messages, per-job progress slots, the command line with its cursor,
 * recolored arrow images and a window border. Point-based labels always go through
 * Graphics.DrawString. Rectangle-based labels use TextRenderer or DrawString depending on
 * ProtoModule.TextRender. Derived themes such as StandardLayoutv2 override single methods and keep
 * the rest.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Drawing;
using Proto.Core.Controls;
using Proto.Core.Utilities;
using Proto.Properties;
using System.Drawing.Imaging;

namespace Proto.Themes
{
	public class StandardLayout : Layout
	{
		/// <summary>
		/// Fills the upper and lower halves with separate brushes, each one pixel taller than half.
		/// For height 21, top covers rows 0 to 10 and bottom covers rows 10 to 20, so an odd height
		/// leaves no gap.
		/// </summary>
		protected virtual void DrawTabBackground(Graphics g, bool selected, int x, int y, Size size)
		{
			Brush top = selected ? GuiManager.Theme.Brushes["tabBgUpperHighlighted"] : GuiManager.Theme.Brushes["tabBgUpper"];
			Brush bottom = selected ? GuiManager.Theme.Brushes["tabBgLowerHighlighted"] : GuiManager.Theme.Brushes["tabBgLower"];
			g.FillRectangle(top, x, y, size.Width, (size.Height / 2) + 1);
			g.FillRectangle(bottom, x, y + (size.Height / 2), size.Width, (size.Height / 2) + 1);
			g.DrawLine(GuiManager.Theme.Pens["tabBorder"], x, y, x, y + size.Height);
		}

		public override Size MeasureText(string text, Font font)
		{
			bool drawTextMethod1 = true;
			if (drawTextMethod1) {
				return TextRenderer.MeasureText(text, font);
			}

			using (Graphics g = GuiManager.MainWindow.CreateGraphics()) {
				if (!string.IsNullOrEmpty(text)) {
					text = text.Replace(' ', 'x');
				}

				SizeF size = g.MeasureString(text, font);
				return new Size((int)size.Width, (int)size.Height);
			}
		}

		/// <summary>
		/// (startX, startY) is the centre. Vertices alternate between the outer radius (radius/2,
		/// integer division) and that radius minus innerIndent, placed half an angle step apart.
		/// numberOfPoints must be positive, since zero throws DivideByZeroException.
		/// </summary>
		public override void DrawStar(Graphics g, Brush brush, int startX, int startY, int radius, int numberOfPoints, double innerIndent)
		{
			// Integer angle step. For 5 points: 72 degrees, so outer tips sit at 0, 72, 144
			// degrees and inner corners at 36, 108, 180 degrees, giving 10 vertices.
			int angle = 360 / numberOfPoints;
			int currentAngle = 0;
			List<PointF> points = new List<PointF>();

			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

			for (int i = 0; i < numberOfPoints; i++) {
				double rad = (currentAngle * Math.PI) / 180.0;
				double oX = startX + (radius / 2) * Math.Cos(rad);
				double oY = startY + (radius / 2) * Math.Sin(rad);
				points.Add(new PointF((float)oX, (float)oY));

				currentAngle += (angle / 2);
				rad = (currentAngle * Math.PI) / 180.0;
				oX = startX + ((radius / 2) - innerIndent) * Math.Cos(rad);
				oY = startY + ((radius / 2) - innerIndent) * Math.Sin(rad);
				points.Add(new PointF((float)oX, (float)oY));

				currentAngle += (angle / 2);
			}

			g.FillPolygon(brush, points.ToArray());
		}

		/// <summary>
		/// Scrolls the strip so the selected tab fits, then draws tabs from left to right until
		/// they pass the window width.
		/// </summary>
		public override void DrawTabs(Graphics g, string[] names, int selectedTab)
		{
			int curX = 0, tabY = 0, tabWidthMargin = -1, startOffset = 0;
			Size[] nameSizes = new Size[names.Length];
			for (int i = 0; i < names.Length; i++) {
				if (ProtoModule.ShowTabNum) {
					// The caller's array is rewritten in place, so "Files" becomes "1. Files".
					names[i] = string.Format("{0}. {1}", (i + 1), names[i]);
				}

				nameSizes[i] = this.MeasureText(names[i], GuiManager.Theme.Fonts["tab"]);
			}

			// Width needed to reach the right edge of the selected tab, counting two margins per
			// tab. The drawn tabs use three margins, so this is only an estimate.
			int selectedTabWidth = nameSizes.Take(selectedTab + 1)
				.Sum(s => s.Width + GuiManager.Theme.TabMargin * 2);

			// Drops leading tabs until the selected one fits. With width 100, TabMargin 5, window
			// 300 and selectedTab 3: 440 becomes 330, then 220, so startOffset is 2.
			while (selectedTabWidth > GuiManager.MainWindow.Width) {
				selectedTabWidth -= nameSizes[startOffset].Width + GuiManager.Theme.TabMargin * 2;
				startOffset++;
			}

			int actualOffset = startOffset;
			foreach (string name in names.Skip(startOffset)) {
				Size tabSize = new Size(nameSizes[actualOffset].Width + GuiManager.Theme.TabMargin * 3,
					nameSizes[actualOffset].Height + GuiManager.Theme.TabMargin * 2);

				// A right arrow means this tab runs past the window edge.
				if (curX + tabSize.Width > GuiManager.MainWindow.Width) {
					DrawArrow(g, GuiManager.MainWindow.Width - 5 - this.GetArrowSize().Height,
						27, GuiManager.Theme.Pens["highlighted"].Color, Direction.Right);
				}

				// A left arrow means some tabs before startOffset are hidden.
				if (startOffset > 0) {
					DrawArrow(g, 5, 27,
						GuiManager.Theme.Pens["highlighted"].Color, Direction.Left);
				}

				bool highlighted = actualOffset == selectedTab;
				DrawTabBackground(g, highlighted, curX, tabY, tabSize);
				string fgName = highlighted ? "selectedTabFg" : "tabFg";
				string bgName = highlighted ? "selectedTabBg" : "tabBg";

				if (highlighted) {
					// The label x is the tab's centre, because the text is center aligned. Only
					// the selected tab gets the shadow pass.
					DrawLabel(g, name, "tab", fgName, bgName, curX + (tabSize.Width / 2),
						tabY + GuiManager.Theme.TabMargin, TextAlign.Center);
				}
				else {
					DrawLabel(g, name, "tab", fgName, curX + (tabSize.Width / 2),
						tabY + GuiManager.Theme.TabMargin, TextAlign.Center);
				}

				// tabWidthMargin is -1, so next to each other tabs overlap by one pixel.
				curX += tabSize.Width + tabWidthMargin;
				if (curX > GuiManager.MainWindow.Width) {
					break;
				}

				actualOffset++;
			}
		}

		/// <summary>
		/// A theme "background" image is drawn at its own size from the origin. Without one, the
		/// clip area is filled with the "windowBackground" brush.
		/// </summary>
		public override void DrawBackground(Graphics g)
		{
			Image bg = null;
			if (GuiManager.Theme.Images.ContainsKey("background")) {
				bg = GuiManager.Theme.Images["background"];
			}

			if (bg == null) {
				g.FillRectangle(GuiManager.Theme.Brushes["windowBackground"], g.ClipBounds);
			}
			else {
				g.DrawImageUnscaled(bg, 0, 0);
			}
		}

		/// <summary>
		/// Brush priority is highlighted, then selected, then the extension color, then the theme
		/// foreground. The font depends on the element type.
		/// </summary>
		public override void DrawProtoListElement(Graphics g, ElementList list, ListElement element, bool selected, bool highlighted, int x, int y, bool truncated)
		{
			Font f = null;
			switch (element.Type) {
				case ListElementType.File:
					f = GuiManager.Theme.Fonts["file"];
					break;

				case ListElementType.Directory:
					f = GuiManager.Theme.Fonts["dir"];
					break;

				case ListElementType.Drive:
					f = GuiManager.Theme.Fonts["drive"];
					break;
			}

			string name = element.Name;
			if (highlighted) {
				DrawLabel(g, name, f, GuiManager.Theme.Brushes["highlighted"], GuiManager.Theme.Brushes["background"], x, y);
			}
			else if (selected) {
				DrawLabel(g, name, f, GuiManager.Theme.Brushes["selected"], GuiManager.Theme.Brushes["background"], x, y);
			}
			else {
				Brush fileBrush = null;
				// In the ExtensionColors lookup, directories use the key ".", drives use ":" and
				// files use their lower-cased extension. If the lookup returns null, the
				// foreground brush is used.
				if (list.ExtensionColors != null && list.UseColors) {
					if (element.Type == ListElementType.Directory) {
						fileBrush = list.ExtensionColors.GetBrush(".");
					}
					else if (element.Type == ListElementType.Drive) {
						fileBrush = list.ExtensionColors.GetBrush(":");
					}
					else {
						fileBrush = list.ExtensionColors.GetBrush(PathOperator.GetExtension(element.Name).ToLower());
					}
				}
	
				DrawLabel(g, name, f, fileBrush ?? GuiManager.Theme.Brushes["foreground"], GuiManager.Theme.Brushes["background"], x, y);
			}

			// Selected entries also get a small "." marker 5 pixels left of the name and 2 pixels
			// above it.
			if (selected) {
				DrawLabel(g, ".", GuiManager.Theme.Fonts["file"], GuiManager.Theme.Brushes["selected"], x - 5, y - 2);
			}
		}

		private void DrawItemFullName(Graphics g, string fullName, int x, int y)
		{
			int margin = 15;
			SizeF fullNameSize = TextRenderer.MeasureText(fullName, GuiManager.Theme.Fonts["info"]);
			Rectangle rect = GetClientRect(g);
			int newX = rect.Width - ((int)fullNameSize.Width + 25);
			int newY = (int)fullNameSize.Height + margin - 5;

			DrawLabel(g, fullName, GuiManager.Theme.Fonts["info"], GuiManager.Theme.Brushes["background"], newX, newY);
		}

		/// <summary>
		/// Both messages are right aligned at 15 pixels from the right edge. The hint sits near the
		/// top and the info line sits just above the bottom margin.
		/// </summary>
		public override void DrawInfoMessages(Graphics g, string infoMessage, string hintMessage)
		{
			int margin = 15;
			Rectangle rect = GuiManager.GetMainWindowRect();
			int newX = rect.Width - margin;
			int newY = margin + 10;

			DrawLabel(g, hintMessage, GuiManager.Theme.Fonts["hint"], GuiManager.Theme.Brushes["hintMessageFg"], GuiManager.Theme.Brushes["hintMessageBg"], newX, newY, TextAlign.Right);
			newY = rect.Height - margin + 5 - GuiManager.Theme.Fonts["info"].Height;
			// InfoBrush carries the current FlashMessage brightness.
			DrawLabel(g, infoMessage, GuiManager.Theme.Fonts["info"], InfoBrush, GuiManager.Theme.Brushes["infoMessageBg"], newX, newY, TextAlign.Right);
		}

		public override void DrawThreadControls(Graphics g, int threadNum, Job job)
		{
			this.DrawThreadIcon(g, threadNum, job);
		}

		/// <summary>
		/// Each thread gets a 100-pixel slot with a 5-pixel gap: x = 4 + threadNum * 105, so thread
		/// 2 starts at 214.
		/// </summary>
		public override void DrawThreadIcon(Graphics g, int threadNum, Job job)
		{
			Rectangle rect = GuiManager.GetMainWindowRect();
			int width = 100, margin = 4;
			int height = 14;
			int y = rect.Height - height - 5;
			int x = margin + (threadNum * (width + 5));
			Brush fg = job.Finished ? GuiManager.Theme.Brushes["jobRunningFg"] : GuiManager.Theme.Brushes["jobStoppedFg"];
			Brush bg = job.Finished ? GuiManager.Theme.Brushes["jobRunningBg"] : GuiManager.Theme.Brushes["jobStoppedBg"];
			Pen border = job.Finished ? GuiManager.Theme.Pens["jobRunningBorder"] : GuiManager.Theme.Pens["jobStoppedBorder"];

			// Progress is a percentage. At 0 no bar or border is drawn, only the name and the ETA.
			if (job.Progress != 0) {
				double progress = (job.Progress / 100.0);
				g.FillRectangle(bg, x, y, (int)(progress * width), height);
				g.DrawRectangle(border, x, y, width, height);
			}

			DrawLabel(g, job.Name, GuiManager.Theme.Fonts["thread"], fg, x + 4, y + 2);

			if (job.ETA > 0) {
				// ETA is in milliseconds. TimeSpan ticks are 100 ns, so ETA * 10000 converts it.
				string durationStr = (new TimeSpan(job.ETA * 10000)).ToLongElapsedString();
				DrawLabel(g, durationStr, GuiManager.Theme.Fonts["thread"], fg, x + width - 4, y + 2, TextAlign.Right);
			}
		}

		/// <summary>
		/// The text and the cursor are both drawn at the fixed point (23, 210).
		/// </summary>
		public override void DrawCommandLine(Graphics g, string visibleText, int cursorPos)
		{
			DrawLabel(g, visibleText, GuiManager.Theme.Fonts["monospaced"],
					GuiManager.Theme.Brushes["commandLineFg"], GuiManager.Theme.Brushes["commandLineBg"], 23, 210);
			if (GuiManager.PromptTickVisible) {
				string tickStr = "_";
				// With a monospaced font, padding "_" to cursorPos + 1 characters puts the
				// underscore under character cursorPos. For cursorPos 3 this gives "   _".
				tickStr = tickStr.PadLeft(cursorPos + 1);
				DrawLabel(g, tickStr, GuiManager.Theme.Fonts["monospaced"],
						GuiManager.Theme.Brushes["commandLineFg"], GuiManager.Theme.Brushes["commandLineBg"], 23, 210);
			}
		}

		/// <summary>
		/// For Center and Right alignment, x is the centre or the right edge of the text, not its
		/// left side.
		/// </summary>
		public override void DrawLabel(Graphics g, string text, Font font, Brush brush, int x, int y, TextAlign align)
		{
			if (align == TextAlign.Center ||
				align == TextAlign.Right) {
				StringFormat format = new StringFormat();
				if (align == TextAlign.Center) {
					format.Alignment = StringAlignment.Center;
				}
				else if (align == TextAlign.Right) {
					format.Alignment = StringAlignment.Far;
				}

				g.DrawString(text, font, brush, x, y, format);
			}
			else {
				g.DrawString(text, font, brush, x, y);
			}
		}

		public override void DrawProtoListElementArrows(Graphics g, bool moreOnRight)
		{
			// The right arrow's left edge is offset by the image's Height, because a quarter turn
			// swaps its width and height. Only one arrow is drawn for each call.
			int leftX = 9, rightX = GuiManager.MainWindow.Width - 9 - this.GetArrowSize().Height;
			int y = (GuiManager.MainWindow.Height / 2) - 15;

			if (moreOnRight) {
				DrawArrow(g, rightX, y, GuiManager.Theme.Pens["highlighted"].Color, Direction.Right);
			}
			else {
				DrawArrow(g, leftX, y, GuiManager.Theme.Pens["highlighted"].Color, Direction.Left);
			}
		}

		public override void PostProcessing(Graphics g)
		{
			// Pulls the rectangle in by one pixel, because DrawRectangle covers Width + 1 by
			// Height + 1 pixels. This keeps the border inside the clip area.
			Rectangle r = GetClientRect(g);
			r.Width -= 1;
			r.Height -= 1;
			g.DrawRectangle(GuiManager.Theme.Pens["windowBorder"], r);
		}

		public override void DrawLabel(Graphics g, string text, Font font, Brush fg, TextAlign align, Rectangle destRect)
		{
			// Null text is treated as empty.
			if (string.IsNullOrEmpty(text)) {
				text = "";
			}

			if (ProtoModule.TextRender) {
				TextFormatFlags flags = TextFormatFlags.Default;
				if (align == TextAlign.Center) {
					flags |= TextFormatFlags.HorizontalCenter;
				}
				else if (align == TextAlign.Right) {
					flags |= TextFormatFlags.Right;
				}

				// The TextRenderer path reads a color, so fg must be a SolidBrush here.
				TextRenderer.DrawText(g, text, font, destRect, ((SolidBrush)fg).Color, flags);
			}
			else {
				if (align == TextAlign.Center ||
					align == TextAlign.Right) {
					StringFormat format = new StringFormat();
					if (align == TextAlign.Center) {
						format.Alignment = StringAlignment.Center;
					}
					else if (align == TextAlign.Right) {
						format.Alignment = StringAlignment.Far;
					}

					g.DrawString(text, font, fg, destRect, format);
				}
				else {
					g.DrawString(text, font, fg, destRect);
				}
			}
		}

		/// <summary>
		/// Returns the size of the unrotated arrow image.
		/// </summary>
		public override Size GetArrowSize()
		{
			return Resources.arrow.Size;
		}

		/// <summary>
		/// Recolors black pixels of the arrow image to the given color while drawing. The image is
		/// rotated for Left, Right and Down and left as it is otherwise.
		/// </summary>
		public override void DrawArrow(Graphics g, int x, int y, Color color, Direction direction)
		{
			Bitmap arrow = Resources.arrow;
			ColorMap arrowColor = new ColorMap();
			arrowColor.OldColor = Color.Black;
			arrowColor.NewColor = color;
			ImageAttributes attr = new ImageAttributes();
			attr.SetRemapTable(new ColorMap[] { arrowColor });
            switch (direction)
            {
                case Direction.Left:
                    arrow.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case Direction.Right:
                    arrow.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case Direction.Down:
                    arrow.RotateFlip(RotateFlipType.Rotate180FlipX);
                    break;
            }
			g.DrawImage(arrow, new Rectangle(x, y, arrow.Width, arrow.Height), 0, 0, arrow.Width, arrow.Height, GraphicsUnit.Pixel, attr);
		}
	}
}
