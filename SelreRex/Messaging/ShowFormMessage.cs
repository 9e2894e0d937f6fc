/*
 * Both form messages carry a form name; CloseFormMessage also records whether the user caused the
 * close, and its parameterless form leaves the name null and ByUser false.
 */
namespace SelreRex.Messaging
{
    public abstract class FormMessage
    {
        public string FormName { get; set; }

        public FormMessage(string form)
        {
            FormName = form;
        }
    }
    public class ShowFormMessage : FormMessage
    {
        public ShowFormMessage(string form) : base(form) { }
    }

    public class CloseFormMessage : FormMessage
    {
        public bool ByUser { get; set; }

        public CloseFormMessage() : this(null, false) { }
        public CloseFormMessage(string form, bool user) : base(form)
        {
            ByUser = user;
        }
    }
}
