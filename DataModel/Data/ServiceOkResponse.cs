/*
 * Response with no fields of its own beyond those inherited from ServiceUserResponse.
 */
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceOkResponse : ServiceUserResponse
    {
        public ServiceOkResponse() :
            base()
        { }
        public ServiceOkResponse(ServiceMessage request) :
            base(request)
        { }
    }
}
