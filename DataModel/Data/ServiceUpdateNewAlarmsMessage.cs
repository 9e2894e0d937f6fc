/*
 * Update message summarising an alarm list: total count, how many changed items are active, and a
 * top alarm chosen as the newest active one or, failing that, the newest confirmed one.
 */
using System;
using DataModel.Model;
using System.Runtime.Serialization;
using System.Linq;
using System.Collections.Generic;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceUpdateNewAlarmsMessage : ServiceUserUpdate
    {
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public int AddedCount { get; set; }
        [DataMember]
        public Alarm TopAlarm { get; set; }

        public ServiceUpdateNewAlarmsMessage()
            : base()
        { }

        public ServiceUpdateNewAlarmsMessage(List<Alarm> items, DataChanges<Alarm> changes) :
            this()
        {
			Count = items.Count;
			// Only updated items in the Active state are counted; with no updated items the count
			// is 0.
			AddedCount = changes.HasUpdatedItems ? changes.UpdatedItems.Where(item =>item.State.Type == Model.AlarmState.AlarmStateType.Active).Count():0;
			var ordered = items.OrderByDescending(item => item.State.Time);
            var alarm =
                ordered.FirstOrDefault(
                    x => x.State.Type == Model.AlarmState.AlarmStateType.Active);
            // With no active and no confirmed alarm, TopAlarm stays null.
            if (alarm == null)
                alarm = ordered.FirstOrDefault(
                    x =>
                        x.State.Type ==
                        Model.AlarmState.AlarmStateType.Confirmed);
            TopAlarm = alarm;
        }
    }
}
