/*
 * A YP reference that adds the Guid of an image to the bit test inherited from YPReference.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Model
{
    [DataContract]
    public class YPImageReference : YPReference
    {
        [DataMember]
        public Guid ImageID { get; set; }

        public YPImageReference()
            : base()
        {
        }
    }
}
