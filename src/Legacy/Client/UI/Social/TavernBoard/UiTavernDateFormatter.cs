/*
 * Turns a UTC timestamp into a short relative age for board labels.
 */
using System;

namespace BELRIRA.Legacy.Client.UI.Social.TavernBoard
{
    internal static class UiTavernDateFormatter
    {
        internal static string Format(DateTime date)
        {
            double totalSeconds = (DateTime.UtcNow - date).TotalSeconds;

            // Anything under ten minutes reads "now", and so does any future time. From ten to 59
            // minutes the label counts whole minutes.
            if (totalSeconds < 60D * 10D)
                return "now";
            if (totalSeconds < 60D * 60D)
                return string.Format("{0} minutes ago", (int)(totalSeconds / 60D));

            if (totalSeconds < 60D * 60D * 24D)
            {
                int hours = (int)(totalSeconds / (60D * 60D));
                if (hours == 1)
                    return "1 hour ago";
                return string.Format("{0} hours ago", hours);
            }

            // Below 28 days the label counts whole days; for example, 200000 seconds gives "2 days
            // ago". Older times show the month name and a two-digit year.
            if (totalSeconds < 60D * 60D * 24D * 28D)
            {
                int days = (int)(totalSeconds / (60D * 60D * 24D));
                if (days == 1)
                    return "1 day ago";
                return string.Format("{0} days ago", days);
            }

            return string.Format("in {0:MMMM} '{1:yy}", date, date);
        }
    }
}
