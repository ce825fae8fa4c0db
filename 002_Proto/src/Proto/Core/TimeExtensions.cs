using System;
using System.Diagnostics;

namespace Proto.Core
{
    public static class TimeExtensions
    {
        /// <summary>
        /// "1 h 2 min 3 s", leaving out the leading parts that are zero ("3 s", "0 s").
        /// </summary>
        public static string ToLongElapsedString(this TimeSpan span)
        {
            if (span.TotalHours >= 1)
                return string.Format("{0} h {1} min {2} s", (int)span.TotalHours, span.Minutes, span.Seconds);
            if (span.TotalMinutes >= 1)
                return string.Format("{0} min {1} s", span.Minutes, span.Seconds);
            return string.Format("{0} s", span.Seconds);
        }

        public static string ToLongElapsedString(this Stopwatch watch)
        {
            return watch.Elapsed.ToLongElapsedString();
        }
    }
}
