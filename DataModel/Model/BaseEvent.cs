/*
 * Event records carrying a timestamp, kind, message and caller, with a debug subtype that adds
 * details. Both are data contracts, and the known-type list lets a DebugEvent travel where a
 * BaseEvent is declared.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    /// <summary>
    /// The serializer calls GetKnownTypes by name to learn which derived types may stand in for
    /// BaseEvent, so a new subclass must be listed there to be accepted.
    /// </summary>
    [KnownType("GetKnownTypes")]
    [DataContract]
    public class BaseEvent : Base
    {
        private static Type[] GetKnownTypes()
        {
            return new Type
            []{
                typeof(BaseEvent),
                typeof(DebugEvent)
            };
        }

        [DataMember]
        public DateTime Time { get; set; }
        [DataMember]
        public Type Data { get; set; }

        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string Caller { get; set; }
        [DataMember]
        public BaseEventType Type { get; set; }

        public BaseEvent(DateTime time, BaseEventType type)
            : base()
        {
            Time = time;
            Type = type;
        }

        /// <summary>
        /// Stamps the event with local time from DateTime.Now. Message and Caller stay null unless
        /// the three-argument constructor sets them.
        /// </summary>
        public BaseEvent(BaseEventType type)
            : this(DateTime.Now, type)
        {
        }

        public BaseEvent(BaseEventType type, string text, string caller)
            : this(type)
        {
            Message = text;
            Caller = caller;
        }

        [DataContract]
        public enum BaseEventType
        {
            [EnumMember]
            Exception,
            [EnumMember]
            Debug,
            [EnumMember]
            Validation,
            [EnumMember]
            Station,
            [EnumMember]
            Message
        }
    }

    [DataContract]
    public class DebugEvent : BaseEvent
    {
        [DataMember]
        public string Details { get; set; }

        public DebugEvent(BaseEventType type, string message, string details, string caller)
            : base(type, message, caller)
        {
            this.Details = details;
        }

    }
}
