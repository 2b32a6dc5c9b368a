/*
 * Formats a timestamp as a short relative label: "방금" under a minute, "N 분전" under an hour, "N
 * 시간전" under a day, the 어제 prefix plus the clock time for one to two days, and the local short
 * time otherwise.
 */
using System;

namespace DravaRen.Helpers
{
    public static class DateTimeFormat
    {
        public static string EasyFormat(this DateTime date,DateTimeKind kind = DateTimeKind.Utc)
        {
            string returnval = null;
            // Subtraction ignores Kind, and DateTime.Now.ToLocalTime() on a Local value returns it
            // unchanged. So all three kind cases below compute the same span and the same default
            // label.
            var timespan = DateTime.Now - date;
            switch (kind)
            {
                case DateTimeKind.Utc:
                    returnval = date.ToLocalTime().ToShortTimeString();
                    timespan = DateTime.Now - date;
                    break;
                case DateTimeKind.Local:
                    returnval = date.ToLocalTime().ToShortTimeString();
                    timespan = DateTime.Now.ToLocalTime() - date;
                    break;
                case DateTimeKind.Unspecified:
                    returnval = date.ToLocalTime().ToShortTimeString();
                    timespan = DateTime.Now - date;
                    break;
            }


            // Example: 26 hours ago gives Days 1 and the 어제 prefix with the time. 50 hours ago
            // gives Days 2 and keeps the plain short time.
            if (timespan.Days == 1)
            {
                returnval = "어제 " + date.ToLocalTime().ToShortTimeString();
            }
            else if (timespan.Days == 0)
            {
                // Example: 90 minutes ago gives Hours 1 and "1 시간전". 30 seconds ago gives Minutes
                // 0 and "방금".
                if (timespan.Hours == 0)
                {
                    returnval = $"{timespan.Minutes} 분전";
                    if (timespan.Minutes == 0)
                    {
                        returnval = "방금";
                    }
                }
                else
                {
                    returnval = $"{timespan.Hours} 시간전";
                }
            }
            return returnval;
        }
    }
}
