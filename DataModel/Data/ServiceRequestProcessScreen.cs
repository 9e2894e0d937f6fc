/*
 * Declares an empty abstract base for global process requests and a request for a named screen at
 * a location.
 */
using System;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public abstract class ServiceGlobalProcessRequest : ServiceRequest
    {
    }

    [DataContract]
    public class ServiceRequestProcessScreen : ServiceGlobalProcessRequest
    {
        [DataMember]
        public Guid Location { get; set; }

        [DataMember]
        public string ScreenName { get; set; }

        public ServiceRequestProcessScreen()
        { }
        public ServiceRequestProcessScreen(Guid location, string screen)
        {
            Location = location;
            ScreenName = screen;
        }
        /// <summary>
        /// Defaults the screen name to "MainScreen" by chaining to the two-argument constructor.
        /// </summary>
        public ServiceRequestProcessScreen(Guid location):
            this(location, "MainScreen")
        { }
    }
}
