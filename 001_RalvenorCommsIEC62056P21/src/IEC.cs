using System;

namespace Ralvenor.Comms.IEC62056P21
{
    /// <summary>
    /// Helpers of the IEC 62056-21 library: the date and time values that W2 and W5 fill in when
    /// the command is sent.
    /// </summary>
    public static class IEC
    {
        /// <summary>
        /// Local date and time for C001: YYMMDDhhmmss.
        /// </summary>
        public static string GetDateTimeC001()
        {
            return DateTime.Now.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// UTC date and time for C003: YYMMDDhhmmss.
        /// </summary>
        public static string GetDateTimeC003()
        {
            return DateTime.UtcNow.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// Time for 0.9.1 in 7 characters: season (1 summer time, 0 standard time), then hhmmss.
        /// </summary>
        public static string GetTimeZS7()
        {
            DateTime now = DateTime.Now;
            return (now.IsDaylightSavingTime() ? "1" : "0") + now.ToString("HHmmss");
        }

        /// <summary>
        /// Date for 0.9.2 in 7 characters: day of the week (1 Monday .. 7 Sunday), then YYMMDD.
        /// </summary>
        public static string GetDateDS7()
        {
            DateTime now = DateTime.Now;
            int dayOfWeek = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
            return dayOfWeek.ToString() + now.ToString("yyMMdd");
        }

        /// <summary>
        /// Date and time for 1-0:0.9.129*255 in 16 characters: YYYYMMDDhhmmss and hundredths.
        /// </summary>
        public static string GetDateTimeEMHNxt4()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssff");
        }
    }
}
