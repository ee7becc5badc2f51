using System;
using System.Globalization;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Stand-in for System.Management's ManagementDateTimeConverter, which Mono leaves
    /// unimplemented (it throws NotImplementedException). Declared in this namespace, it takes the
    /// framework's place for the SDK classes here that write and read event timestamps and date
    /// status items as DMTF text: yyyyMMddHHmmss.ffffff, then the sign and minutes of the UTC
    /// offset, e.g. 20240102030405.000000+060.
    /// </summary>
    internal static class ManagementDateTimeConverter
    {
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            int offsetMinutes = int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture);
            return new DateTime(time.Ticks, DateTimeKind.Utc).AddMinutes(-offsetMinutes).ToLocalTime();
        }

        public static string ToDmtfDateTime(DateTime date)
        {
            int offsetMinutes = (int)TimeZone.CurrentTimeZone.GetUtcOffset(date).TotalMinutes;
            return date.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + (offsetMinutes < 0 ? "-" : "+") + Math.Abs(offsetMinutes).ToString("000", CultureInfo.InvariantCulture);
        }
    }
}
