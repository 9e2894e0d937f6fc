/*
 * Empty message type; its type alone identifies the event.
 */
namespace SelreRex.Messaging
{
    public class ScreenLoadedMessage { }
}
