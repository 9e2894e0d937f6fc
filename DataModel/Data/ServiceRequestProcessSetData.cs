/*
 * Process request for a location that carries the changed values as a list of YPAddressValue
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestProcessSetData : ServiceUserProcessDataRequest
    {
		[DataMember]
		public List<YPAddressValue> ChangedData { get; set; }
     
		public ServiceRequestProcessSetData()
		{ }

        /// <summary>
        /// Stores the given list reference itself, without copying it.
        /// </summary>
        public ServiceRequestProcessSetData(Guid location, List<YPAddressValue> changedData): 
            base(location)
        {
			ChangedData = changedData;
        }       
    }
}
