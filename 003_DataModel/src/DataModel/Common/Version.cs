using System;
using System.Linq;

namespace DataModel.Common
{
    public class Version
    {
        public static int GetVersionNr(string version)
        {
            try
            {
                return Convert.ToInt32(String.Concat(version.Split('.')));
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
            return GetVersionNr(version) > 8070;
        }
    }
}
