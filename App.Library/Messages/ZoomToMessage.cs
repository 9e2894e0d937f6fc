/*
 * Carries the locations to zoom to and whether to animate the zoom. Animation is on by default,
 * and LocationListViewModel sends a single location with it enabled.
 */
using DataModel.Model;
using System;
using System.Collections.Generic;

namespace App.Messages {
    public class ZoomToMessage {
        public List<Location> Locations { get; set; }
        public Boolean Animated { get; set; }
        public ZoomToMessage(List<Location> locations, bool animated = true) {
            Locations = locations;
            Animated = animated;
        }
    }
}
