/*
 * Wraps a single pin Guid, supplied through the constructor.
 */
using System;

namespace App.Messages {
    public class ClickedMessage {
        public Guid PinID { get; set; }
        public ClickedMessage(Guid pin) {
            PinID = pin;
        }
    }
}
