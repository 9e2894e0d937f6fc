/*
 * Update message that carries a notification channel as a Uri.
 */
using System;
using DataModel.Model;
using System.Runtime.Serialization;

namespace DataModel.Data
{
    [DataContract]
    public class ServiceUpdateNotificationChannelMessage : ServiceUserUpdate
    {
        [DataMember]
        public Uri Channel { get; set; }

        public ServiceUpdateNotificationChannelMessage()
            : base()
        { }

        /// <summary>
        /// Chains to the parameterless constructor, then stores the channel Uri.
        /// </summary>
        public ServiceUpdateNotificationChannelMessage(Uri channel)
            : this()
        {
            Channel = channel;
        }
    }
}
