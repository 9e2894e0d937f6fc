/*
 * Update message that points back to a request through its RequestID data member.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceDataErrorMessage : ServiceUserUpdate
    {
        [DataMember]
        public Guid RequestID { get; set; }

        public ServiceDataErrorMessage()
            : base()
        { }

        public ServiceDataErrorMessage(Guid request)
            : this()
        {
            RequestID = request;
        }
    }
}
