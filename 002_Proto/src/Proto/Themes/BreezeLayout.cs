/*
 * Supplies a theme layout that paints each tab background as two stacked vertical gradients, with
 * separate colour sets for selected and unselected tabs. It draws each job as a 100-pixel progress
 * outline with the job name over it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Proto.Core;
using Proto.Core.Utilities;

namespace Proto.Themes
{
    internal class BreezeLayout:StandardLayout
    {
        public BreezeLayout()
        {
                  
        }

        protected override void DrawTabBackground(Graphics g, bool selected, int x, int y, Size size)
        {
            var col1 = selected ? Color.FromArgb(0, 155, 183) : Color.FromArgb(113, 175, 186);
            var col2 = selected ? Color.FromArgb(0, 139, 169) : Color.FromArgb(104, 162, 172);
            var col3 = selected ? Color.FromArgb(0, 67, 111) : Color.FromArgb(51, 105, 116);
            var col4 = selected ? Color.FromArgb(0, 139, 169) : Color.FromArgb(104, 162, 172);

            var gr1 = new LinearGradientBrush(new Rectangle(x, y,size.Width, size.Height/2), col1, col2, LinearGradientMode.Vertical);
            var gr2 = new LinearGradientBrush(new Rectangle(x, y-2, size.Width, size.Height/2+2), col3, col4, LinearGradientMode.Vertical);

            // The two fills each cover half the height plus one row and overlap around the middle.
            g.FillRectangle(gr1, x, y, size.Width, size.Height / 2 + 1);
            g.FillRectangle(gr2, x, y + size.Height/2-1, size.Width, size.Height / 2 + 1);
            gr1.Dispose();
            gr2.Dispose();

            g.DrawLine(Pens.Gray, x, y, x, y + size.Height);
        }

        public override void DrawThreadIcon(Graphics g, int threadNum, Job job)
        {
            var mainRect = GuiManager.GetMainWindowRect();

            var height = 14;

            // 14 pixels plus a 5-pixel margin above the bottom of the main window.
            var top = mainRect.Height - height - 5;
            // Each job slot is 105 pixels wide, a 100-pixel bar plus a 5-pixel gap, so job 2
            // starts at x=214.
            var left = 4 + threadNum * 105;
            var c = job.Finished
                ? GuiManager.Theme.Brushes["highlighted"]
                : GuiManager.Theme.Brushes["foreground"];


            // The filled width is job.Progress in pixels, which fits the 100-pixel outline when
            // Progress is a percentage.
            g.FillRectangle(GuiManager.Theme.Brushes["selected"], left, top, job.Progress, height);
            g.DrawRectangle(new Pen(GuiManager.Theme.Brushes["highlighted"]), left, top, 100, height);
            g.DrawString(job.Name, GuiManager.Theme.Fonts["thread"], c, left + 4, top+2);
        }
    }
}
