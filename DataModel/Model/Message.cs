/*
 * A message tied to a descent by ID and type, whose lifecycle is kept as an ordered list of
 * timestamped states. State reads and appends the newest entry, and Root reads and prepends the
 * oldest. Both return a throwaway Unknown placeholder when the list is empty. MessageState records
 * each step's text, kind, time and user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class Message : Base
    {
        [DataMember]
        public Guid DescentID { get; set; }

        [DataMember]
        public string DescentType { get; set; }

        [DataMember]
        public MessageType Type { get; set; }

        [DataMember]
        public List<MessageState> States { get; set; }

        /// <summary>
        /// The Unknown fallback is built fresh on every read and never added to States, so reading
        /// it changes neither Count nor equality.
        /// </summary>
        public MessageState State
        {
            get
            {
                if (States != null && States.Count > 0)
                    return States.Last();
                return
                    new MessageState()
                    {
                        Type = MessageState.MessageStateType.Unknown,
                        Time = DateTime.Now,
                        Text = "Unknown"
                    };
            }
            // Setting State appends rather than replaces, so the assigned value becomes the last
            // entry and the next read returns it.
            set { States.Add(value); }
        }

        public MessageState Root
        {
            get
            {
                if (States != null && States.Count > 0)
                    return States.First();
                return
                    new MessageState()
                    {
                        Type = MessageState.MessageStateType.Unknown,
                        Time = DateTime.Now,
                        Text = "Unknown"
                    };
            }
            // Inserting at index 0 makes the value the new root and moves all earlier states one
            // place later.
            set { States.Insert(0, value); }
        }

        public Message()
            : base()
        {
            States = new List<MessageState>();
        }

        /// <summary>
        /// Type is not part of the comparison. States must match in count and order, using each
        /// state's own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Message)
            {
                var a = obj as Message;
                return a.DescentID.Equals(DescentID) &&
                    Equals(a.DescentType, DescentType) &&
                    a.States.SequenceEqual(States);
            }
            return base.Equals(obj);
        }

        [DataContract]
        public enum MessageType
        {
            [EnumMember]
            Alarm,
            [EnumMember]
            Warning
        }
    }

    [DataContract]
    public class MessageState : Base
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public MessageStateType Type { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public Guid User { get; set; }

        /// <summary>
        /// Time defaults to local now and User to Guid.Empty.
        /// </summary>
        public MessageState()
        {
            User = Guid.Empty;
            Time = DateTime.Now;
        }

        [DataContract]
        public enum MessageStateType
        {
            [EnumMember]
            Active,
            [EnumMember]
            Confirmed,
            [EnumMember]
            Solved,
            [EnumMember]
            Removed,
            [EnumMember]
            Archived,
            [EnumMember]
            Unknown
        }
    }

}
