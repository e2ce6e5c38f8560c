/*
 * Formats how long ago a post was created as a localized age string, picking now, seconds,
 * minutes, hours, days or weeks by the elapsed time.
 */
using System;
using Ralrazo.NewCore;
using Ralrazo.Localization;
using Ralrazo.Models;

namespace Ralrazo.Utilities
{
    public static class PostAgeFormatter
    {
        public static String CreatedTimeToAge(long createdTime)
        {
            // The timestamp is converted through UnixDateTimeConverter and subtracted from
            // DateTime.UtcNow.
            return CreatedTimeToAge(DateTime.UtcNow - UnixDateTimeConverter.ToDateTime(createdTime));
        }

        public static string CreatedTimeToAge(DateTime createdTime)
        {
            // The DateTime is subtracted from DateTime.UtcNow as it is, so it is expected in UTC.
            return CreatedTimeToAge(DateTime.UtcNow - createdTime);
        }

        static string CreatedTimeToAge(TimeSpan age)
        {
            string returnString = String.Empty;
            // Ages under one second, including negative ones from times in the future, show as
            // now.
            if (age < TimeSpan.FromSeconds(1))
            {                
                returnString = StringLibrary.FeedItemAge_Now;
            }
            else if (age < TimeSpan.FromMinutes(1))
            {
                returnString = string.Format(StringLibrary.FeedItemAge_Seconds, (int)age.TotalSeconds);
            }
            else if (age < TimeSpan.FromHours(1))
            {
                returnString = string.Format(StringLibrary.FeedItemAge_Minutes, (int)age.TotalMinutes);
            }
            else if (age < TimeSpan.FromDays(1))
            {
                returnString = string.Format(StringLibrary.FeedItemAge_Hours, (int)age.TotalHours);
            }
            else if (age < TimeSpan.FromDays(7))
            {
                returnString = string.Format(StringLibrary.FeedItemAge_Days, (int)age.TotalDays);
            }
            else
            {
                // Whole days are truncated before dividing by 7, so 20 days gives 20 / 7 = 2
                // weeks.
                returnString = string.Format(StringLibrary.FeedItemAge_Weeks, (int)age.TotalDays/7);
            }

            return returnString;
        }

    }
}
