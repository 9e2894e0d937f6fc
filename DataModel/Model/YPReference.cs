/*
 * Abstract base for references tied to one bit of a value, deciding whether that bit is set.
 * Json.NET is routed through YPReferenceConverter because the abstract type cannot be created
 * directly.
 */
using DataModel.Common;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    [JsonConverter(typeof(YPReferenceConverter))]
    public abstract class YPReference : Base
    {
        [DataMember]
        public int Bit { get; set; }

        [DataMember]
        public bool IsDefault { get; set; }

        public YPReference() : base()
        {
            IsDefault = false;
            Bit = 0;
        }

        /// <summary>
        /// With Bit 2, the value 4 counts as set. The value 0 counts as set only when IsDefault is
        /// true.
        /// </summary>
        public virtual bool IsSet(int value)
        {
            return (value == 0 && IsDefault) || (value & (1 << Bit)) != 0;
        }
    }
}
