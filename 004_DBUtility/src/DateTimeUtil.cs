/*
 * Converts between local DateTime values and Unix timestamps in seconds or milliseconds, always
 * measured from a UTC 1970 epoch so the local offset is applied only once.
 */
using System;

namespace DBUtility
{
    /// <summary>
    /// Unix 时间戳与本地时间互转
    /// </summary>
    public static class DateTimeUtil
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// 本地时间转秒级时间戳
        /// </summary>
        public static long DateTimeToTimeStamp(DateTime time)
        {
            // ToUniversalTime treats an Unspecified kind as local time. The cast truncates toward
            // zero, so sub-second parts are dropped and a round trip back can lose them.
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }

        /// <summary>
        /// 本地时间转毫秒级时间戳
        /// </summary>
        public static long DateTimeToLongTimeStamp(DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// 秒级时间戳转本地时间
        /// </summary>
        public static DateTime TimeStampToDateTime(long timeStamp)
        {
            // Result has Kind Local, shifted by the machine's current time zone rules for that
            // instant.
            return Epoch.AddSeconds(timeStamp).ToLocalTime();
        }

        /// <summary>
        /// 毫秒级时间戳转本地时间
        /// </summary>
        public static DateTime LongTimeStampToDateTime(long timeStamp)
        {
            return Epoch.AddMilliseconds(timeStamp).ToLocalTime();
        }
    }
}
