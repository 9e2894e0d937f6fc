/*
 * Envelope that pairs a ServiceMessage with its own ID and a sender Guid; the cancellation token
 * is not a data member.
 */
using DataModel.Model;
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace DataModel.Data
{
    [DataContract]
    public class WebMessage
    { 
        [DataMember]
        public ServiceMessage Message { get; set; }
        [DataMember]
        public Guid ID { get; set; }
        [DataMember]
        public Guid Sender { get; set; }
        public CancellationToken Token { get; set; }

        public override string ToString()
        {
            // Shows the inner message's text when present, else the default type name.
            if (Message != null)
                return Message.ToString();
            return base.ToString();
        }
    }
}
