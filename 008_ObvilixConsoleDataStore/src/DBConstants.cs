/*
 * Holds shared integer constants named as length limits for table, temporary table, column and
 * prefix names.
 */
namespace Obvilix.Console.DataStore
{
    public static class DBConstants
    {
        public const int maxTableNameLen = 255;
        public const int maxTempTableNameLen = 116;
        public const int maxColumnNameLen = 128;
        public const int maxPrefixLen = 47;
    }
}
