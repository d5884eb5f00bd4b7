// Stand-in for the maker's ZalvaZo.Common library (ZalvaZo.Common.Extensions): ISO 8601 dates as
// the cloud system reads them.
using System;
using System.Globalization;

namespace ZalvaZo.Common.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Round-trip ISO 8601 in UTC, e.g. 2024-05-01T10:20:30.1234567Z.
        /// </summary>
        public static string ToISOString(this DateTime value)
        {
            return value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
