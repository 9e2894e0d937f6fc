/*
 * Message carrying the view-model that a reset is meant for.
 */
using SelreRex.ViewModel;

namespace SelreRex.Messaging
{
    public class SendResetMessage
    {
        public IYPBaseViewModel ResetComponent { get; set; }
        public SendResetMessage(IYPBaseViewModel resetComponent)
        {
            ResetComponent = resetComponent;
        }
    }
}
