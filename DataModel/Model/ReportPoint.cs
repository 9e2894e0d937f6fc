/*
 * One point of a report part: its position, kind, name, recorded condition, optional numeric
 * value, decimal limit and unit, as a data contract.
 */
using DataModel.Common;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class ReportPoint : Base
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public int PointID { get; set; }

        [DataMember]
        public ReportPointType Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ReportConditionType Condition { get; set; }

        /// <summary>
        /// Nullable, so a point without a reading holds null rather than zero.
        /// </summary>
        [DataMember]
        public double? Value { get; set; }

        [DataMember]
        public int DecimalsLimit { get; set; }

        [DataMember]
        public string Unit { get; set; }

        public ReportPoint()
            : base()
        {
        }

        [DataContract]
        public enum ReportConditionType
        {
            [EnumMember]
            Ok,
            [EnumMember]
            Average,
            [EnumMember]
            Bad,
            [EnumMember]
            Replaced,
            [EnumMember]
            Undefined,
            /// <summary>
            /// Normal is an alias with the same underlying value as Ok, so the two cannot be told
            /// apart at run time. It has no EnumMember attribute of its own.
            /// </summary>
            Normal = Ok
        }

        [DataContract]
        public enum ReportPointType
        {
            [EnumMember]
            ConditionOkBad,
            [EnumMember]
            ConditionOkAverageBad,
            [EnumMember]
            ConditionReplacedOkBad,
            [EnumMember]
            ConditionReplacedOkAverageBad,
            [EnumMember]
            Measurement,
            /// <summary>
            /// Value and Condition alias Measurement and ConditionOkBad in the same way, sharing
            /// their numbers.
            /// </summary>
            Value = Measurement, Condition = ConditionOkBad
        }
    }
}
