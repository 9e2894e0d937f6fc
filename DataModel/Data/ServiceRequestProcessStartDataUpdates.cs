/*
 * Process request for a location that carries its own request Guid and a list of addresses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestProcessStartDataUpdates : ServiceUserProcessDataRequest
    {
        [DataMember]
        public Guid RequestID { get; set; }

        [DataMember]
        public List<YPAddress> AddressList { get; set; }

        public ServiceRequestProcessStartDataUpdates()
        { }

        public ServiceRequestProcessStartDataUpdates(Guid location, Guid request, List<YPAddress> addressList): 
            base(location)
        {
            // This RequestID is supplied by the caller and is a separate field from the message's
            // own ID.
            RequestID = request;
            AddressList = addressList;
        }
    }
}
