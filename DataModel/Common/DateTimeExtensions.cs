/*
 * Formats DateTime values for display, choosing a shorter form the nearer the time is to the
 * current local clock, with fixed-pattern helpers for time and date strings.
 */
using System;

namespace DataModel.Common
{
    public static class DateTimeExtensions
    {
        public static string ToAbbreviatedTime(this DateTime time)
        {
            var now = DateTime.Now;
            // A time under 23 hours old with the same day of year as now counts as today and shows
            // only the time; failing that, under six days old shows the short weekday name, e.g. a
            // time two days ago.
            if (((now - time) < TimeSpan.FromHours(23)) && time.DayOfYear == now.DayOfYear)
                return time.ToShortTimeString();
            else if ((now - time) < TimeSpan.FromDays(6))
                return time.ToString("ddd");
            else if (now.Year == time.Year)
                return time.ToString("d-M");
            else
                return time.ToString("yyyy");
        }

		public static string ToMediumDateString(this DateTime time)
		{
			var now = DateTime.Now;
			if (((now - time) < TimeSpan.FromHours(23)) && time.DayOfYear == now.DayOfYear)
				return time.ToShortTimeString();
			else if (now.Year == time.Year)
				return time.ToString("dddd d MMMM");
			else
				return time.ToString("ddd d MMMM yyyy");
		}

		public static bool IsToday(this DateTime time)
		{
			var now = DateTime.Now;
			// Uses the same today test as the two formatters above.
			return ((now - time) < TimeSpan.FromHours(23)) && time.DayOfYear == now.DayOfYear;
		}

		public static string ToShortTimeString(this DateTime time)
        {
			return time.ToString("H:mm:ss");
        }

		public static string ToTimeString(this DateTime time)
		{
			return time.ToString("H:mm");
		}

		public static string ToLongDateString(this DateTime time)
		{
			return time.ToString("dddd d MMMM yyyy");
		}

		public static string ToShortDateString(this DateTime time)
		{
			return time.ToString("dddd d-MM-yy");
		}
	}
}
