/*
 * Abstract request base that carries a User as a data member for derived requests.
 */
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
    [DataContract]
    public abstract class ServiceUserCarsRequest : ServiceRequest
    {
        [DataMember]
        public User User { get; set; }

        public ServiceUserCarsRequest()
        { }
        public ServiceUserCarsRequest(User user)
        {
            User = user;
        }
    }
}
