/*
 * Carries a property name and its string value together as one message payload.
 */
namespace SelreRex.Messaging
{
    public class LevelComponentPropertyMessage
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public LevelComponentPropertyMessage(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
