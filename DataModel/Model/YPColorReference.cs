/*
 * A YP reference that adds a color string to the bit test inherited from YPReference.
 */
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class YPColorReference : YPReference
    {
        [DataMember]
        public string Color { get; set; }

        public YPColorReference()
            : base()
        {
        }
    }
}
