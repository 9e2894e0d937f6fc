/*
 * Process request for a location that carries only a RequestID Guid beyond the inherited fields.
 */
using System;
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestProcessStopDataUpdates : ServiceUserProcessDataRequest
    {
        [DataMember]
        public Guid RequestID { get; set; }

        public ServiceRequestProcessStopDataUpdates()
        { }

        /// <summary>
        /// Passes the location to the base as LocationID.
        /// </summary>
        public ServiceRequestProcessStopDataUpdates(Guid location, Guid request) : 
            base(location)
        {
            RequestID = request;
        }
    }
}
