using System;
using System.Drawing;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Drawing;

namespace Proto.Themes
{
	class StandardLayoutv2 : StandardLayout
	{
		public override void DrawThreadIcon(Graphics g, int threadNum, Job job)
		{
			Rectangle rect = GuiManager.GetMainWindowRect();
			int width = 120, barHeight = 3;
			int y = rect.Height - GuiManager.Theme.Fonts["thread"].Height - barHeight - 8;
			int x = 10 + (threadNum * (width + 5));
			int artifYDelta = GuiManager.Theme.Fonts["thread"].Height + 2;
			Brush fg = job.Finished ? GuiManager.Theme.Brushes["jobRunningFg"] : GuiManager.Theme.Brushes["jobStoppedFg"];
			Brush bg = job.Finished ? GuiManager.Theme.Brushes["jobRunningBg"] : GuiManager.Theme.Brushes["jobStoppedBg"];
			Pen border = job.Finished ? GuiManager.Theme.Pens["jobRunningBorder"] : GuiManager.Theme.Pens["jobStoppedBorder"];

			if (job.Progress == 0) {
				/*
				 * To find current position we need to calculate cycle interval in ms and then
				 * divide remainder of total milliseconds by cycle interval ms and drawing bg rectangle
				 * at relative x position.
				 */
				int cycleMs = 3000;
				int currentCycleMs = (int)((DateTime.Now - job.StartedDate).TotalMilliseconds % cycleMs);
				int rectX = x + (int)(((double)currentCycleMs / (double)cycleMs) * width);

				int rectWidth = width - (rectX - x);
				int blockWidth = 10;
				int actualBlockWidth = rectWidth < blockWidth ? rectWidth : blockWidth;

				/*
				 * How this algoritham works.
				 * Current pos of bg rect is: RectX = x + (CmCm / Cm) * w
				 * Delta between start of background rect and empty space is: Delta = w - (RectX - x)
				 */

				g.FillRectangle(bg, rectX, y + artifYDelta, actualBlockWidth, barHeight);
				g.DrawRectangle(border, x, y + artifYDelta, width, barHeight);
			}
			else {
				double progress = (job.Progress / 100.0);
				g.FillRectangle(bg, x, y + artifYDelta, (int)(progress * width), barHeight);
				g.DrawRectangle(border, x, y + artifYDelta, width, barHeight);
			}

			DrawLabel(g, job.Name, GuiManager.Theme.Fonts["thread"], fg, GuiManager.Theme.Brushes["background"],
				x, y);

			if (job.ETA > 0) {
				string durationStr = (new TimeSpan(job.ETA * 10000)).ToLongElapsedString();
				DrawLabel(g, durationStr, GuiManager.Theme.Fonts["thread"], fg, GuiManager.Theme.Brushes["background"],
					x + width, y, TextAlign.Right);
			}
		}
	}
}
