/*
 * Process request for a location that also carries a component Guid and a YPAddress.
 */
using System;
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestProcessReset : ServiceUserProcessDataRequest
	{
        [DataMember]
        public Guid Component { get; set; }

        [DataMember]
        public YPAddress Address { get; set; }

        public ServiceRequestProcessReset()
		{ }

        /// <summary>
        /// The location goes to the base class as LocationID; component and address are stored
        /// here.
        /// </summary>
        public ServiceRequestProcessReset(Guid location, Guid component, YPAddress address) : 
            base(location)
        {
            Component = component;
            Address = address;
        }
    }
}
