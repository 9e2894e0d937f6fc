/*
 * Request, tied to a user, to put an alarm into a given state; only the alarm's ID is stored, not
 * the whole alarm.
 */
using DataModel.Model;
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestAlarmSetState : ServiceUserCarsRequest
    {
        [DataMember]
        public Guid Alarm { get; set; }

        [DataMember]
        public AlarmState State { get; set; }

        public ServiceRequestAlarmSetState()
        { }

        public ServiceRequestAlarmSetState(User user, Alarm alarm, AlarmState state):
            base(user)
        {
            // Needs a non-null alarm.
            Alarm = alarm.ID;
            State = state;
        }
    }
}
