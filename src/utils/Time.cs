using System;

namespace Front.utils
{
    public static class Time
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Now in Unix seconds.
        /// </summary>
        public static long ConvertDateTimeInt()
        {
            return (long)(DateTime.UtcNow - Epoch).TotalSeconds;
        }

        /// <summary>
        /// Local time of Unix seconds given as text; a fraction is allowed ("1700000000.123").
        /// The text is read in the current culture, as the callers make it with Convert.ToString.
        /// </summary>
        public static DateTime GetTime(string unixSeconds)
        {
            decimal seconds = Convert.ToDecimal(unixSeconds);
            return Epoch.AddMilliseconds((double)Math.Round(seconds * 1000)).ToLocalTime();
        }
    }
}
