/*
 * Names a target component, one of its properties and a new string value;
 * YPBaseViewModel.OnSetProperty sends it when no component up the parent chain has that name.
 */
using SelreRex.ViewModel;

namespace SelreRex.Messaging
{
    public class SetPropertyMessage
    {
        public string ComponentName { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }


        public SetPropertyMessage(string component, string property, string value)
        {
            ComponentName = component;
            PropertyName = property;
            Value = value;
        }
    }
}
