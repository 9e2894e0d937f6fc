/*
 * Message naming the view-model whose edit state changed, for its Messenger recipients.
 */
using SelreRex.ViewModel;

namespace SelreRex.Messaging
{
    public class NotifyEditChangedMessage
    {
        public IYPBaseViewModel EditComponent { get; set; }
        public NotifyEditChangedMessage(IYPBaseViewModel editComponent)
        {
            EditComponent = editComponent;
        }
    }
}
