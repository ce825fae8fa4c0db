/*
 * Draws each background job as a thin horizontal bar along the bottom of the main window, with the
 * job name above it and, when known, the remaining time right-aligned. A bevel comes from a
 * lighter and a darker shade of the job's background brush. Those shades are cached, rebuilt only
 * when the brush changes and disposed on Unload. A job with zero progress shows a short block
 * sliding across the bar instead of a fill.
 */
using System;
using System.Drawing;
using Proto.Core;
using Proto.Core.Drawing;
using Proto.Core.Utilities;

namespace Proto.Themes
{
    /// <summary>
    /// Kod ze standardowego layout tabu jobow/watkow
    /// </summary>
    internal class StandardLayoutv4 : StandardLayout
    {
        /// <summary>
        /// Shades derived from originalBrush; both are always recreated together from the same base
        /// colour.
        /// </summary>
        private SolidBrush darker;
        private SolidBrush lighter;

        /// <summary>
        /// Used only for a reference comparison that detects a change of brush; the theme owns it,
        /// and it is never disposed here.
        /// </summary>
        private SolidBrush originalBrush;

        public override void Unload()
        {
            base.Unload();
            ClearBrushes();
            originalBrush = null;
        }

        private void ClearBrushes()
        {
            if (darker != null)
            {
                darker.Dispose();
                darker = null;
            }
            if (lighter != null)
            {
                lighter.Dispose();
                lighter = null;
            }
        }

        public override void DrawThreadIcon(Graphics g, int threadNum, Job job)
        {
            var mainRect = GuiManager.GetMainWindowRect();
            var progressWidth = 120;
            var barHeight = 5;
            // Labels are drawn at top, and the bar at top + offset, one text line lower.
            var top = mainRect.Height - GuiManager.Theme.Fonts["thread"].Height - barHeight - 8;
            // Slots are 125 pixels apart, so job 1 starts at x=135.
            var left = 10 + threadNum*(progressWidth + 5);
            var offset = GuiManager.Theme.Fonts["thread"].Height + 2;

            var c = job.Finished ? GuiManager.Theme.Brushes["jobRunningFg"] : GuiManager.Theme.Brushes["jobStoppedFg"];
            var b = job.Finished ? GuiManager.Theme.Brushes["jobRunningBg"] : GuiManager.Theme.Brushes["jobStoppedBg"];
            var pen = job.Finished ? GuiManager.Theme.Pens["jobRunningBorder"] : GuiManager.Theme.Pens["jobStoppedBorder"];


            if (originalBrush != (SolidBrush)b)
            {
                originalBrush = (SolidBrush)b;

                ClearBrushes();

                var hslcol = new HSLColor(originalBrush.Color);
                // Each step removes 20% of the current luminosity, so a base of 0.5 gives 0.4 for
                // lighter and 0.32 for darker.
                hslcol.Luminosity -= 0.20 * hslcol.Luminosity;
                lighter = new SolidBrush(hslcol);

                hslcol.Luminosity -= 0.20 * hslcol.Luminosity;
                darker = new SolidBrush(hslcol);
            }

            if (job.Progress == 0)
            {
                // simulate "searching"


                const int animationTime = 3000;
                // The time since the job started, wrapped to a 3-second cycle, sets the block's
                // position: at 1500 ms it sits at left + 60.
                var time = (int)((DateTime.Now - job.StartedDate).TotalMilliseconds % animationTime);
                var animationProgress = left + ((double)time / animationTime * progressWidth);
                var remainingWidth = progressWidth - ((int)animationProgress - left);
                const int minimumWidth = 10;
                // Near the right end the block shrinks so it stays inside the bar: at 2900 ms it
                // sits at left + 116 and is 4 pixels wide.
                var size = remainingWidth < minimumWidth ? remainingWidth : minimumWidth;

                g.FillRectangle(b, (int)animationProgress, top + offset, size, barHeight);
                g.FillRectangle(lighter, (int)animationProgress, top + offset + barHeight -2, size, 1);
                g.FillRectangle(darker, (int)animationProgress, top + offset + barHeight -1, size, 1);
                g.DrawRectangle(pen, left, top + offset, progressWidth, barHeight);


            }
            else
                // progress
            {
                // Progress is read as a percentage, so 50 fills 60 of the 120 pixels.
                var percent = job.Progress / 100d;
                g.FillRectangle(b, left, top + offset, (int)(percent*progressWidth), barHeight);
                g.FillRectangle(lighter, left, top + offset + barHeight -2, (int)(percent*progressWidth), 1);
                g.FillRectangle(darker, left, top + offset + barHeight -1, (int)(percent*progressWidth), 1);
                g.DrawRectangle(pen, left, top + offset, progressWidth, barHeight);
            }

            DrawLabel(g, job.Name, GuiManager.Theme.Fonts["thread"], c, GuiManager.Theme.Brushes["background"], left, top);
            
            if (job.ETA > 0)
            {
                // ETA is multiplied by 10 000 to turn milliseconds into TimeSpan ticks.
                var str = new TimeSpan(job.ETA*10000).ToLongElapsedString();
                DrawLabel(g, str, GuiManager.Theme.Fonts["thread"], c, GuiManager.Theme.Brushes["background"], left + progressWidth, top, TextAlign.Right);
            }

        }
    
    }
}
