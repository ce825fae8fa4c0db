/*
 * Stand-in for FriendlyDateTimeParser (an outside library reading dates as people write them).
 * Parse reads the forms the properties prompt offers, starting from the base date: "now", a time
 * "HH:mm[:ss]", a date "dd/MM[/yy[yy]]" (also with "-" or "."), so the prompt's own
 * "HH:mm dd/MM/yyyy", and relative terms added up ("-2 days + 3 sec"; s, m, h, d, w, month, y).
 * Text with none of these leaves the base date.
 */
using System;
using System.Text.RegularExpressions;

namespace FriendlyDateTimeParser
{
    public static class DateTimeParser
    {
        public static DateTime Parse(string text, DateTime baseDate)
        {
            DateTime result = baseDate;
            text = text.Trim().ToLower();
            if (text.StartsWith("now"))
            {
                result = DateTime.Now;
                text = text.Substring(3);
            }
            Match m = Regex.Match(text, @"(\d{1,2}):(\d{1,2})(?::(\d{1,2}))?");
            if (m.Success)
            {
                int seconds = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
                result = new DateTime(result.Year, result.Month, result.Day, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), seconds);
                text = text.Remove(m.Index, m.Length);
            }
            m = Regex.Match(text, @"(\d{1,2})[/\-.](\d{1,2})(?:[/\-.](\d{2,4}))?");
            if (m.Success)
            {
                int year = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : result.Year;
                if (year < 100)
                    year += 2000;
                result = new DateTime(year, int.Parse(m.Groups[2].Value), int.Parse(m.Groups[1].Value), result.Hour, result.Minute, result.Second);
                text = text.Remove(m.Index, m.Length);
            }
            foreach (Match r in Regex.Matches(text, @"([+-]?)\s*(\d+)\s*([a-z]+)"))
            {
                int n = int.Parse(r.Groups[2].Value) * (r.Groups[1].Value == "-" ? -1 : 1);
                string unit = r.Groups[3].Value;
                if (unit.StartsWith("mo"))
                    result = result.AddMonths(n);
                else if (unit.StartsWith("s"))
                    result = result.AddSeconds(n);
                else if (unit.StartsWith("m"))
                    result = result.AddMinutes(n);
                else if (unit.StartsWith("h"))
                    result = result.AddHours(n);
                else if (unit.StartsWith("d"))
                    result = result.AddDays(n);
                else if (unit.StartsWith("w"))
                    result = result.AddDays(7 * n);
                else if (unit.StartsWith("y"))
                    result = result.AddYears(n);
            }
            return result;
        }
    }
}
