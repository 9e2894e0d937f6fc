/*
 * Response base that links back to its request by storing the request's ID.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceResponse : ServiceMessage
    {
		[DataMember]
        public Guid RequestID { get; set; }

		public ServiceResponse()
			: base()
		{ }

		public ServiceResponse(ServiceMessage request)
			: this()
		{
			RequestID = request.ID;
            // A response built from a request is marked as an Action message.
            MessageType = ServiceMessageType.Action;
        }
    }
}
