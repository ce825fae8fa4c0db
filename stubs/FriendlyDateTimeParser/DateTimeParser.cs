/*
 * Stand-in for FriendlyDateTimeParser (an outside library reading dates as people write them).
 * Parse reads the prompt's own format "HH:mm dd/MM/yyyy", else any date the culture reads;
 * text it cannot read leaves the base date.
 */
using System;
using System.Globalization;

namespace FriendlyDateTimeParser
{
    public static class DateTimeParser
    {
        public static DateTime Parse(string text, DateTime baseDate)
        {
            DateTime result;
            if (DateTime.TryParseExact(text.Trim(), "HH:mm dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            if (DateTime.TryParse(text, out result))
                return result;
            return baseDate;
        }
    }
}
