/*
 * Empty marker class; receivers act on its type alone.
 */
namespace App.Messages {
    public class ConnectionLostMessage {
    }
}
