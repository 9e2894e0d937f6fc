/*
 * Carries a list of alarms, stored as the reference the caller passes, not copied.
 */
using DataModel.Model;
using System.Collections.Generic;

namespace App.Messages {
    public class ShowLocationAlarmsOnMapMessage {
        public List<Alarm> Alarms { get; set; }
        public ShowLocationAlarmsOnMapMessage(List<Alarm> alarms) {
            Alarms = alarms;
        }
    }
}
