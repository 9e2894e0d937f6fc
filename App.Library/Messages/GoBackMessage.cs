/*
 * Empty class: sending an instance is the entire message.
 */
namespace App.Messages {
    public class GoBackMessage {
    }
}
