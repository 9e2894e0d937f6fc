/*
 * Update message that carries a notification token as a string.
 */
using DataModel.Model;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceUpdateNotificationTokenMessage : ServiceUserUpdate
    {
        [DataMember]
        public string Token { get; set; }

        public ServiceUpdateNotificationTokenMessage()
            : base()
        { }

        /// <summary>
        /// Chains to the parameterless constructor before storing the token.
        /// </summary>
        public ServiceUpdateNotificationTokenMessage(string token) : this()
        {
            Token = token;
        }
    }
}
