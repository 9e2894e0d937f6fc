/*
 * Update message that carries one Alarm object as its data-contract payload.
 */
using DataModel.Model;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceNotifyAlarmMessage : ServiceUserUpdate
    {
        [DataMember]
        public Alarm Alarm { get; set; }

        public ServiceNotifyAlarmMessage()
            : base()
        { }

        /// <summary>
        /// Chains to the parameterless constructor, then stores the alarm.
        /// </summary>
        public ServiceNotifyAlarmMessage(Alarm alarm) :
            this()
        {
            Alarm = alarm;
        }
    }
}
