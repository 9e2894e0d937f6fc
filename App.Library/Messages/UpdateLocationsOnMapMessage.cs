/*
 * Same shape for locations: separate added and removed lists, each held by reference exactly as
 * the constructor receives it.
 */
using DataModel.Model;
using System.Collections.Generic;

namespace App.Messages {
    public class UpdateLocationsOnMapMessage {
        public List<Location> Added { get; set; }
        public List<Location> Removed { get; set; }
        public UpdateLocationsOnMapMessage(List<Location> added, List<Location> removed) {
            Added = added;
            Removed = removed;
        }
    }
}
