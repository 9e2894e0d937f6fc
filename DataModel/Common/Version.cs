/*
 * Converts dotted version strings to comparable numbers for a threshold check.
 */
using System;
using System.Linq;

namespace DataModel.Common
{
    public class Version
    {
        public static long GetVersionNr(string version)
        {
            try
            {
                // Up to four parts fill 16 bits each, padded with zeros, so "8.0.7" equals
                // 8*65536^3 + 7*65536; any unparsable or out-of-range part, or a null string,
                // gives 0.
                return version.Split('.').Concat(new[] { "0", "0", "0" }).Take(4).Aggregate(0L, (nr, part) => nr * 65536 + Convert.ToUInt16(part));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Web Notification Service is available for server versions after 8.0.7.0
        /// </summary>
        public static bool SupportsWNS(string version)
        {
            return GetVersionNr(version) > GetVersionNr("8.0.7.0");
        }
    }
}
