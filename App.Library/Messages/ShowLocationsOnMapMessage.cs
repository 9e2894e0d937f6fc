/*
 * Carries locations to show as pins along with an Append flag. The list is stored by reference, so
 * later changes by the caller stay visible.
 */
using DataModel.Model;
using System.Collections.Generic;

namespace App.Messages {
    public class ShowLocationsOnMapMessage {
        public List<Location> Pins { get; set; }
        public bool Append { get; set; }

        public ShowLocationsOnMapMessage(List<Location> pins, bool append) {
            Pins = pins;
            Append = append;
        }
    }
}
