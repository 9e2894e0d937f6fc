/*
 * Abstract response base that only forwards its constructors to ServiceResponse.
 */
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public abstract class ServiceUserResponse : ServiceResponse
    {
        public ServiceUserResponse() :
            base()
        { }

        public ServiceUserResponse(ServiceMessage request) :
            base(request)
        { }
    }
}
