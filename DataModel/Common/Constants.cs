/*
 * Holds a fixed service name and a fixed service Guid as static values.
 */
using System;

namespace DataModel.Common
{
    public static class Constants
    {
        public static string YPService = "YPService";
        public static Guid YPServiceID = Guid.Parse("4b84f6b3-b3ae-4729-b720-1cc4dcebe2b5");
    }
}
