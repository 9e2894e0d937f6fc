/*
 * Message carrying one flag telling whether an update should happen.
 */
namespace SelreRex.Messaging
{
    public class ShouldUpdateMessage
    {
        public bool Should { get; set; }

        public ShouldUpdateMessage(bool should)
        {
            Should = should;
        }
    }
}
