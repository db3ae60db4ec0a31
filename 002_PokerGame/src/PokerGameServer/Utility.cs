using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace PokerGameServer
{
    /// <summary>
    /// Null-safe conversions: bad or missing input gives the default value instead of throwing.
    /// </summary>
    public static class Utility
    {
        public static int StrToInt(this string value, int defaultValue = 0)
        {
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        }

        public static long StrToInt64(this string value, long defaultValue = 0)
        {
            return long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        }

        public static decimal StrToDecimal(this string value, decimal defaultValue = 0)
        {
            return decimal.TryParse(value?.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        }

        public static double StrToDouble(this string value, double defaultValue = 0)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        }

        /// <summary>
        /// "true" / "false" in any case, or a number where anything but 0 is true.
        /// </summary>
        public static bool StrToBool(this string value, bool defaultValue = false)
        {
            if (bool.TryParse(value?.Trim(), out var r))
                return r;
            return long.TryParse(value?.Trim(), out var n) ? n != 0 : defaultValue;
        }

        /// <summary>
        /// Creates the folder that will hold the file at filename.
        /// </summary>
        public static void CreateFolderIfNeeded(string filename)
        {
            var folder = Path.GetDirectoryName(filename);
            if (string.IsNullOrEmpty(folder) == false)
                Directory.CreateDirectory(folder);
        }

        public static DateTime UnixTimeToDateTime(long unixTime)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
        }

        public static string DateTimeToString(DateTime date)
        {
            return date.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Deep copy through the JSON form the object travels in.
        /// </summary>
        public static T Clone<T>(T source)
        {
            return source == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
