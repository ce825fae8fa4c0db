using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.Calendar;
using Proto.Plugins.DiskChart;
using Xunit;

namespace Proto.Tests
{
    [Collection("Proto")]
    public class CalendarChartRegeditTests
    {
        [Fact]
        public void CalendarArrowsMoveTheDayAndCtrlCCopiesItAltCAddsIt()
        {
            // as the window receives alt+4 (ProtoKey("alt 4") prints "alt D4", not the mapped "alt 4")
            ProtoApp.Ui(() => Engine.ProcessKey(new ProtoKey(Keys.Alt | Keys.D4)));
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as CalendarView;
            Assert.NotNull(view);
            Assert.Equal(DateTime.Today, view.HighlightedDay);

            ProtoApp.Press("Right");
            ProtoApp.Press("Down");
            Assert.Equal(DateTime.Today.AddDays(8), view.HighlightedDay);
            ProtoApp.Press("Up");
            ProtoApp.Press("Left");
            ProtoApp.Press("Left");
            Assert.Equal(DateTime.Today.AddDays(-1), view.HighlightedDay);

            string day = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");
            ProtoApp.Press("ctrl C");
            Assert.Equal(day, ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Press("alt C");
            Assert.Equal(day + Environment.NewLine + day, ProtoApp.Ui(() => Engine.OS.ClipboardGetText()));
            ProtoApp.Ui(() => view.CloseTab());
        }
    
        [Fact]
        public void DiskChartShowsTheSizesBiggestFirstReturnEntersASubfolderBackLeavesIt()
        {
            string dir = ProtoApp.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "big", "inner"));
            File.WriteAllBytes(Path.Combine(dir, "big", "a.bin"), new byte[1000]);
            File.WriteAllBytes(Path.Combine(dir, "big", "inner", "b.bin"), new byte[2000]);
            File.WriteAllBytes(Path.Combine(dir, "small.txt"), new byte[100]);

            // as the file manager's ctrl G sends it
            ProtoApp.Ui(() => Engine.SendMessageToModule("DiskSpaceChart", "CalculateChart", dir));
            var view = ProtoApp.Ui(() => Engine.FocusedTab) as DiskChartView;
            Assert.Equal(new[] { "big 3000", "small.txt 100" }, Chart(view));

            ProtoApp.Press("Return");
            Assert.Equal(new[] { "inner 2000", "a.bin 1000" }, Chart(view));
            ProtoApp.Press("Back");
            Assert.Equal(new[] { "big 3000", "small.txt 100" }, Chart(view));
            Assert.Equal("big", view.HighlightedItem.Element.Name);

            var big = new Proto.Core.Utilities.DriveElement(Path.Combine(dir, "big"));
            Assert.Equal(new long[] { 2, 1 }, new[] { big.GetFileCount(), big.GetFolderCount() });
            ProtoApp.Ui(() => view.CloseTab());
        }

        private static string[] Chart(DiskChartView view)
        {
            for (int i = 0; i < 100 && !view.Measured; i++)
                Thread.Sleep(100);
            return view.Items.Select(c => c.Element.Name + " " + c.Size).ToArray();
        }
    }
}
