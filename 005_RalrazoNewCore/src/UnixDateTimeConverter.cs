/*
 * Converts between DateTime and Unix time in seconds or milliseconds, counted from midnight 1
 * January 1970 on an epoch whose Kind is unspecified.
 */
using System;

namespace Ralrazo.NewCore
{
    public static class UnixDateTimeConverter
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1);

        public static DateTime ToDateTime(double unixDateTime)
        {
            // Convert.ToInt64 rounds half to even, so 2.5 gives 2 seconds and 3.5 gives 4.
            return ToDateTime(Convert.ToInt64(unixDateTime));
        }

        public static DateTime ToDateTime(long unixDateTime)
        {
            return epoch.AddSeconds(unixDateTime);
        }

        public static long ToUnixTimeAsMilliseconds(this DateTime dateTime)
        {
            return (long)(dateTime - epoch).TotalMilliseconds;
        }

        public static long ToUnixTimeAsSeconds(DateTime dateTime)
        {
            return (long)(dateTime - epoch).TotalSeconds;
        }
    }
}
