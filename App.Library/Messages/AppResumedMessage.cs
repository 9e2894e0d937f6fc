/*
 * Empty class: the message type is itself the whole payload.
 */
namespace App.Messages {
    public class AppResumedMessage {
    }
}
