/*
 * Global data request that carries one work order Guid as a data member.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceRequestReportParts : ServiceGlobalDataRequest
    {           
        [DataMember]
        public Guid WorkOrderID { get; set; }
     }
}
