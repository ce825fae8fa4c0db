/*
 * Draws each background job as a narrow vertical bar near the bottom of the main window, with the
 * job name to its right and, when known, the remaining time on the line below. Progress fills the
 * bar from the bottom up. A job with zero progress shows a short block sliding down the bar
 * instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Proto.Core;

namespace Proto.Themes
{
    internal class StandardLayoutv3 : StandardLayout
    {
        public override void DrawThreadIcon(Graphics g, int threadNum, Job job)
        {
            var mainRect = GuiManager.GetMainWindowRect();
            var font = GuiManager.Theme.Fonts["thread"];
            var progressWidth = 100;

            // The bar is two text lines tall and 3 pixels wide, so the name and ETA labels line up
            // beside it.
            var h = font.Height*2;
            var w = 3;
            var top = mainRect.Height - h - 6;
            var left = 10 + threadNum * (progressWidth + 5);

            var c = job.Finished ? GuiManager.Theme.Brushes["jobRunningFg"] : GuiManager.Theme.Brushes["jobStoppedFg"];
            var b = job.Finished ? GuiManager.Theme.Brushes["jobRunningBg"] : GuiManager.Theme.Brushes["jobStoppedBg"];
            var pen = job.Finished ? GuiManager.Theme.Pens["jobRunningBorder"] : GuiManager.Theme.Pens["jobStoppedBorder"];


            if (job.Progress == 0)
            {
                // simulate "searching"
                const int animationTime = 3000;
                var time = (int)((DateTime.Now - job.StartedDate).TotalMilliseconds % animationTime);
                // Over each 3-second cycle the block moves from top to bottom: at 1500 ms it
                // starts h/2 below top, and in the last 10 pixels it shrinks to stay inside the
                // outline.
                var animationProgress = top + ((double)time / animationTime * h);
                var remainingHeight = h - ((int)animationProgress - top);
                const int minimumHeight = 10;
                var size = remainingHeight < minimumHeight ? remainingHeight : minimumHeight;

                g.FillRectangle(b, left, (int)animationProgress, w, size);
                g.DrawRectangle(pen, left, top, w, h);
            }
            else
            {
                // With h=30, progress 40 fills the lowest 12 pixels.
                var filledHeight = job.Progress / 100d * h;
                g.FillRectangle(b, left, (top + h) - (int)filledHeight, w, (int)filledHeight);
                g.DrawRectangle(pen, left, top, w, h);
            }

            left += w + 5;
            DrawLabel(g, job.Name, font, c, GuiManager.Theme.Brushes["background"], left, top);

            if (job.ETA > 0)
            {
                var str = new TimeSpan(job.ETA * 10000).ToLongElapsedString();
                DrawLabel(g, str, font, c, GuiManager.Theme.Brushes["background"], left, top + font.Height);
            }
        }

        
    }
}
