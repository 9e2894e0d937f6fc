/*
 * Message type with no members; only its type is sent.
 */
namespace SelreRex.Messaging
{
    public class SendDataMessage
    {
    }
}
