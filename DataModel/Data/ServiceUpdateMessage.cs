/*
 * Defines two generic update messages: one carries lists of updated and removed items and is typed
 * as a status update, the other carries updates tied to a request ID and prints them in its text
 * form.
 */
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace DataModel.Data
{
	[DataContract]
	public class ServiceUpdateMessage<T> : ServiceUserUpdate
    {
        [DataMember]
		public List<T> UpdatedItems { get; set; }
        
        [DataMember]
        public List<T> RemovedItems { get; set; }

        public ServiceUpdateMessage()
            : base()
        { }

		public ServiceUpdateMessage(List<T> added, List<T> removed)
			: this()
		{
			UpdatedItems = added;
            RemovedItems = removed;
            // Only this constructor sets the type; the parameterless one keeps the base default.
            MessageType = ServiceMessageType.StatusUpdate;
        }
    }

    [DataContract]
    public class ServiceDataUpdateMessage<T> : ServiceUserUpdate
    {
        [DataMember]
        public List<T> Updates { get; set; }

        [DataMember]
        public Guid RequestID { get; set; }

        public ServiceDataUpdateMessage()
            : base()
        { }

        public ServiceDataUpdateMessage(Guid request, List<T> updates)
            : this()
        {
            RequestID = request;
            Updates = updates;
        }

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			// Needs Updates set; each item follows a space, so updates a and b give
			// "ServiceDataUpdateMessage  a b" with two spaces.
			foreach(var update in Updates)
			{
				sb.AppendFormat(" {0}", update);
			}
			return string.Format("ServiceDataUpdateMessage {0}", sb);
		}


	}
}
