/*
 * Describes a set of alarm changes as two lists, added and removed. Both lists are kept as the
 * exact references the caller passes.
 */
using DataModel.Model;
using System.Collections.Generic;

namespace App.Messages {
    public class UpdateLocationAlarmsOnMapMessage {
        public List<Alarm> Added { get; set; }
        public List<Alarm> Removed { get; set; }
        public UpdateLocationAlarmsOnMapMessage(List<Alarm> added, List<Alarm> removed) {
            Added = added;
            Removed = removed;
        }
    }
}
