using System;
using System.Drawing;
using Proto.Core;
using Proto.Core.Controls;
using Proto.Core.Utilities;

namespace Proto.Plugins.Calendar
{
    /// <summary>
    /// Shows the month around the highlighted day; the arrows move the day by a day or a week and the
    /// day can be copied or added to the clipboard.
    /// </summary>
    public class CalendarView : Tab
    {
        private const string dateFormat = "dd/MM/yyyy";
        private int startX = 20, startY = 39, cellWidth = 40, cellHeight = 22;

        public DateTime HighlightedDay { get; private set; }

        public override string Name
        {
            get { return "Calendar"; }
        }

        public override bool SavesSession
        {
            get { return false; }
        }

        public override bool GoBackToPrevTab
        {
            get { return true; }
        }

        public CalendarView()
        {
            HighlightedDay = DateTime.Today;
            ShowHighlightedDay();
        }

        public string HighlightedDayText
        {
            get { return HighlightedDay.ToString(dateFormat); }
        }

        private void MoveDays(int days)
        {
            HighlightedDay = HighlightedDay.AddDays(days);
            ShowHighlightedDay();
        }

        private void ShowHighlightedDay()
        {
            Message = HighlightedDay.ToLongDateString();
        }

        public void GoLeft()
        {
            MoveDays(-1);
        }

        public void GoRight()
        {
            MoveDays(1);
        }

        public void GoUp()
        {
            MoveDays(-7);
        }

        public void GoDown()
        {
            MoveDays(7);
        }

        public void CopyDate()
        {
            Engine.OS.ClipboardSetText(HighlightedDayText);
            Engine.Message = string.Format("'{0}' copied to clipboard", HighlightedDayText);
        }

        public void AddDate()
        {
            string text = Engine.OS.ClipboardGetText();
            Engine.OS.ClipboardSetText(text == "" ? HighlightedDayText : text + Environment.NewLine + HighlightedDayText);
            Engine.Message = string.Format("'{0}' added to clipboard", HighlightedDayText);
        }

        public override void DrawView(Graphics g)
        {
            Layout layout = GuiManager.Layout;
            var font = GuiManager.Theme.Fonts["file"];
            DateTime first = new DateTime(HighlightedDay.Year, HighlightedDay.Month, 1);
            // the grid starts on the Monday of the week with the 1st
            DateTime day = first.AddDays(-(((int)first.DayOfWeek + 6) % 7));

            layout.DrawLabel(g, first.ToString("MMMM yyyy"), "dir", "highlighted", "background", startX, startY);
            int y = startY + cellHeight + 6;
            for (int i = 0; i < 7; i++)
            {
                string dayName = day.AddDays(i).ToString("ddd");
                layout.DrawLabel(g, dayName, "file", "selected", startX + i * cellWidth + cellWidth / 2, y, TextAlign.Center);
            }

            for (int week = 0; week < 6; week++)
            {
                y += cellHeight;
                for (int i = 0; i < 7; i++)
                {
                    int x = startX + i * cellWidth;
                    if (day == HighlightedDay)
                    {
                        g.FillRectangle(GuiManager.Theme.Brushes["selected"], x + 2, y - 2, cellWidth - 4, cellHeight - 2);
                        layout.DrawLabel(g, day.Day.ToString(), font, GuiManager.Theme.Brushes["selectedTabFg"], x + cellWidth / 2, y, TextAlign.Center);
                    }
                    else
                    {
                        string brush = day.Month != first.Month ? "tabFg" : (day == DateTime.Today ? "highlighted" : "foreground");
                        layout.DrawLabel(g, day.Day.ToString(), font, GuiManager.Theme.Brushes[brush], x + cellWidth / 2, y, TextAlign.Center);
                    }
                    day = day.AddDays(1);
                }
            }
        }
    }
}
