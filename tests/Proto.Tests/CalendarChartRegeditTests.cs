using System;
using System.Windows.Forms;
using Proto.Core;
using Proto.Core.Utilities;
using Proto.Plugins.Calendar;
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
    }
}
