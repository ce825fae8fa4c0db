/*
 * A layout without tab backgrounds that draws each job as a bar at the bottom of the window.
 */
using System;
using System.Drawing;

namespace Proto.Themes {
    internal class MudLayout : StandardLayout {
        public MudLayout() {
        }
        protected override void DrawTabBackground(Graphics g, bool selected, int x, int y, Size size) {
            //no background!
        }

        public override void DrawThreadIcon(Graphics g, int threadNum, Core.Job job) {
            Rectangle mainWindowRect = Core.GuiManager.GetMainWindowRect();

            int height = 14;
            int top = mainWindowRect.Height - height - 5;
            // Slots are 105 px apart and 100 px wide, so Progress maps straight to fill width: job
            // 2 at 40% fills x 214 to 254.
            int left = 4 + threadNum * 105;
            Brush b = job.Finished? Brushes.LightGray : Core.GuiManager.Theme.Brushes["foreground"];
            g.FillRectangle(Brushes.DarkSlateGray, left, top, job.Progress, height);
            g.DrawRectangle(Pens.DarkGray, left, top, 100, height);
            g.DrawString(job.Name, Core.GuiManager.Theme.Fonts["thread"], b, left+4, top+2);
        }
    }
}
