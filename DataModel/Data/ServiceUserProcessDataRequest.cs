/*
 * Abstract base for process requests at a location: only LocationID is a data member, while User
 * and Location are set locally through setter methods and are not data members, so they do not
 * travel with the message.
 */
using System;
using System.Runtime.Serialization;
using DataModel.Model;

namespace DataModel.Data
{
	[DataContract]
	public abstract class ServiceUserProcessDataRequest : ServiceUserDataRequest
    {
		[DataMember]
		public Guid LocationID { get; set; }

        public User User { get; private set; }
        public Location Location { get; private set; }

        public ServiceUserProcessDataRequest()
		{ }

		public ServiceUserProcessDataRequest(Guid location)
		{
			LocationID = location;
		}

        public void SetLocation(Location location)
        {
            Location = location;
        }

        public void SetUser(User user)
        {
            User = user;
        }
    }
}
