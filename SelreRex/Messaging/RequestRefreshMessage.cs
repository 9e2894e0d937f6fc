/*
 * An empty message type; its arrival is the whole signal.
 */
namespace SelreRex.Messaging
{
    public class RequestRefreshMessage { }
}
