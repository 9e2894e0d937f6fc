/*
 * Exception carrying the type name of a message that could not be resolved.
 */
using System;

namespace DataModel.Common.Exceptions
{
    public class UnknownServiceMessageException: Exception
    {
        public string WantedType { get; set; }

        public UnknownServiceMessageException(string type)
        {
            WantedType = type;
        }
    }
}
