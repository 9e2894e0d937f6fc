/*
 * Empty marker class whose type alone carries the signal.
 */
namespace App.Messages {
    public class AppSuspendedMessage {
    }
}
