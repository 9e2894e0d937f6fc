/*
 * Wraps one Location passed to the constructor and keeps that reference.
 */
namespace App.Messages {
    public class OpenLocationMessage {
        public DataModel.Model.Location Location { get; set; }
        public OpenLocationMessage(DataModel.Model.Location location) {
            Location = location;
        }
    }
}
