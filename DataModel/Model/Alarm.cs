/*
 * Models an alarm as an ordered history of AlarmState entries. The first entry (Root) holds the
 * original text and time, and the last entry (State) gives the current status. Equality, hashing,
 * display and the IsBetterThan ranking all read these two ends, so the order in which states are
 * added matters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace DataModel.Model
{
    [DataContract]
    public class Alarm : Base
    {
        #region DataContract
        [DataMember]
        public Guid DescentID { get; set; }
        [DataMember]
        public string DescentName { get; set; }
        public string AlarmText { get { return this.Root.Text; } }
        [DataMember]
        public string DescentType { get; set; }

        [DataContract()]
        public enum AlarmType : int { [EnumMember()] Alarm, [EnumMember()] Warning, ALARM = Alarm, Fire = Alarm }

        [DataMember]
        public AlarmType Type { get; set; }
        [DataMember]
        public List<AlarmState> States { get; set; }
        #endregion



        /// <summary>
        /// Returns the newest entry. On a null or empty list it returns a new Unknown placeholder
        /// timed at the moment of the call, and that placeholder is not stored. Setting appends a
        /// new current state.
        /// </summary>
        public AlarmState State
        {
            get
            {
                if (States != null && States.Count > 0) { return States.Last(); }
                else { return new AlarmState { Type = AlarmState.AlarmStateType.Unknown, Time = DateTime.Now, Text = "Unknown" }; }
            }
            set { this.States.Add(value); }
        }

        /// <summary>
        /// Returns the oldest entry, with the same placeholder rule as State. Setting inserts at
        /// index 0, which changes AlarmText and the time used for ranking.
        /// </summary>
        public AlarmState Root { get
            {
                if (States != null && States.Count > 0) return States.First();
                else return new AlarmState { Type = AlarmState.AlarmStateType.Unknown, Time = DateTime.Now, Text = "Unknown" };
            }
            set { this.States.Insert(0, value); }
        }

        public Alarm()
        {
            this.States = new List<AlarmState>();
        }

        /// <summary>
        /// Two alarms are equal when their current state type, DescentID and DescentType match;
        /// their texts, times and ID are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Alarm)
            {
                var other = obj as Alarm;

                if (other.State.Type == State.Type && other.DescentID.Equals(this.DescentID) && string.Equals(other.DescentType, DescentType))
                {
                    return true;
                }
                return false;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Uses only the current state type, which equal alarms always share, so it agrees with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return State.Type.GetHashCode();
        }

        /// <summary>
        /// With the same current type, the newer Root time wins. Otherwise Active beats anything
        /// and Confirmed beats any other non-Active type. Example: Confirmed against Solved is
        /// true, Solved against Confirmed is false, and Solved against Removed is false both ways.
        /// </summary>
        public bool IsBetterThan(Alarm other)
        {
            if (this.State.Type == other.State.Type)
            {
                return this.Root.Time > other.Root.Time;
            }
            else
            {
                if (State.Type == AlarmState.AlarmStateType.Active)
                {
                    return true;
                }

                if (other.State.Type == AlarmState.AlarmStateType.Active)
                {
                    return false;
                }

                if (State.Type == AlarmState.AlarmStateType.Confirmed)
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return $"{base.ToString()} -> ID ({ID}) - {State.Type} - {Root.Time} : {AlarmText}/{DescentName}";
        }

    }

    [DataContract]
    public class AlarmState : Base
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public AlarmStateType Type { get; set; }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public Guid User { get; set; }

        /// <summary>
        /// Aliases such as Triggered, Cleared or GEANNULEERD share values with the first eight
        /// members, so Cleared == Acknowledged holds.
        /// </summary>
        [DataContract]
        public enum AlarmStateType : int {
            [EnumMember()] Active, [EnumMember()] Confirmed, [EnumMember()] Solved, [EnumMember()] Removed, [EnumMember()] Archived, [EnumMember()]Unknown,
            [EnumMember()] Acknowledged, [EnumMember()] Assigned,
            Triggered = Active, ACTIEF = Active, In = Active, New = Active, BEVESTIGD = Acknowledged, Cleared = Acknowledged,
            OPGEHEVEN = Confirmed, GEACCEPTEERD = Assigned, GEANNULEERD = Removed
        }

        public AlarmState()
        {
            this.User = Guid.Empty;
            this.Time = DateTime.Now;
        }
    }
}
