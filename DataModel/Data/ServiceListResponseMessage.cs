/*
 * Generic response carrying a list of items for a given request; its text form reports the item
 * count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceListResponseMessage<T> : ServiceUserResponse
    {
        [DataMember]
        public List<T> List { get; set; }

        public ServiceListResponseMessage()
        { }
        public ServiceListResponseMessage(ServiceMessage request, List<T> list)            
            :base(request)
        {
            List = list;
        }

        public override string ToString()
        {
            // Needs List set; three items give the base text followed by " Count = 3".
            return String.Format("{0} Count = {1}", base.ToString(), List.Count);
        }
    }
}
