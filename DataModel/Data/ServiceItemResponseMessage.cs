/*
 * Generic response carrying a single item of any type for a given request.
 */
using DataModel.Model;
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceItemResponseMessage<T> : ServiceUserResponse
    {
        [DataMember]
        public T Item { get; set; }

        public ServiceItemResponseMessage()
        { }
        public ServiceItemResponseMessage(ServiceMessage request, T item) :
            base(request)
        {
            Item = item;
        }

        public override string ToString()
        {
            // Appends the item's own text to the base message text after a dash.
            return String.Format("{0} - {1}", base.ToString(), Item.ToString());
        }
    }
}
