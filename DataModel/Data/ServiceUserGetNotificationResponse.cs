/*
 * Response that wraps another ServiceMessage, linked to the request through the base constructor.
 */
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceUserGetNotificationResponse : ServiceUserResponse
    {
        [DataMember]
        public ServiceMessage Message { get; set; }

        public ServiceUserGetNotificationResponse()
        { }
        public ServiceUserGetNotificationResponse(ServiceMessage request, ServiceMessage message)            
            :base(request)
        {
            Message = message;
        }
    }
}
