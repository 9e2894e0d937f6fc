/*
 * WorkerMessage is the root message. It carries a sender, a cancellation token, an ID created on
 * first read, and a ToString that reads like the type name. WorkerMessage<T> wraps a model object
 * and takes its ID from that object; the request and response variants add an origin, and the
 * response variant also keeps its request. EventMessage stamps its text with the local time and
 * renders it as a row of three quoted fields, with GetFormat giving the matching header. The
 * exception and user variants build that text from an exception message or from a service event.
 */
using DataModel.Model;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization.Json;
using System.Threading;

namespace DataModel.Messaging
{
	/// <summary>
	/// root Message type used within GAIN 4.0
	/// </summary>
	public class WorkerMessage : DataModel.Routing.IMessage, IBase
	{
		private Guid _ID = Guid.Empty;

		public Guid Sender { get; set; }
		
		public CancellationToken Token { get; set; }
		
		/// <summary>
		/// A new Guid is created the first time the ID is read while the field is empty, and then
		/// kept. Setting Guid.Empty makes the next read create a fresh one.
		/// </summary>
		public virtual Guid ID
		{
			get
			{
				if (_ID == Guid.Empty)
				{
					_ID = Guid.NewGuid();
				}
				return _ID;
			}
			set
			{
				_ID = value;
			}
		}

		/// <summary>
		/// Type names of generic types carry an arity suffix such as "WorkerMessage`1". It is cut
		/// at the backtick and the argument names are added, so ResponseMessage&lt;A,B&gt; prints
		/// as "ResponseMessage&lt;A,B&gt;". Arguments use only their own Name, so a List&lt;int&gt;
		/// argument shows as "List`1".
		/// </summary>
		public override string ToString()
		{
			Type myType = this.GetType();
			Type[] genericArguments = myType.GenericTypeArguments;
			string myName = myType.Name;
			if (genericArguments.Length > 0)
			{
				int tick = myName.IndexOf('`');
				if (tick >= 0)
					myName = myName.Substring(0, tick);
				myName += "<";
				for (int i = 0; i < genericArguments.Length; i++)
				{
					myName += genericArguments[i].Name;
					if(1 + i < genericArguments.Length)
						myName += ",";
				}
				myName += ">";
			}
			return myName;
		}
	}
	
	
	/// <summary>
	/// generic event type for sending model object events around
	/// </summary>
	/// <typeparam name="T">the typr of the event</typeparam>
	public class WorkerMessage<T> : WorkerMessage where T:IBase
	{
		public T Message { get; set; }

		/// <summary>
		/// Only the getter is overridden, so the inherited setter writes a field this getter never
		/// reads. ID always comes from Message, which must be set before ID is read.
		/// </summary>
		public override Guid ID
		{
			get
			{ 
				return Message.ID;
			}
		}

		public WorkerMessage(Guid sender, T message)
		{
			Sender = sender;
			Message = message;
		}

		public override string ToString()
		{
			return String.Format("{0} - {1}", base.ToString(), Message);
		}
	}



	public class RequestMessage<T> : WorkerMessage<T> where T:IBase
	{
		/// <summary>
		/// Origin is a public field here, while ResponseMessage declares it as a property.
		/// </summary>
		public Guid Origin;

		public RequestMessage(Guid origin, Guid sender, T message) : base(sender, message)
		{
			Origin = origin;
		}
	}

	public class ResponseMessage<RequestType,T> : WorkerMessage<T> where T : IBase
	{
		public Guid Origin { get; set; }

		public RequestType Request { get; set; }

		public ResponseMessage(Guid origin, Guid sender, RequestType request, T message) : base(sender, message)
		{
			Origin = origin;
			Request = request;
		}
	}

	/// <summary>
	/// TextMessage used by the transceiver to send log events to gain.
	/// </summary>
	/// <seealso cref="WorkerMessage" />
	public class EventMessage : WorkerMessage
	{
		public string Caller  { get; set; }
		public string Text { get; set; }
		public DateTime MessageTime { get; set; }

		public EventMessage(string caller, string text)
		{
			Caller = caller;
			Text = text;
			MessageTime = DateTime.Now;
		}

		public EventMessage(object caller, string text):this(caller.ToString(), text)
		{
		}

		/// <summary>
		/// Produces a row like "&lt;yyyy-MM-dd HH:mm:ss.fff&gt;","caller","text", with millisecond
		/// precision in local time.
		/// </summary>
		public override string ToString()
		{
			return String.Format("\"{0}\",\"{1}\",\"{2}\"", MessageTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Caller, Text);
		}

		/// <summary>
		/// Header row with the same column order as ToString.
		/// </summary>
		public static string GetFormat()
		{
			return String.Format("\"{0}\",\"{1}\",\"{2}\"", "time", "caller", "text");
		}
	}

	public class ExceptionMessage : EventMessage
	{
		public Exception Exception { get; set; }

		/// <summary>
		/// The text is the message, a space, then the exception message, e.g. "load failed" with
		/// "timeout" gives "load failed timeout".
		/// </summary>
		public ExceptionMessage(object caller, Exception e, string message) : base(caller, message + " " + e.Message)
		{
			Exception = e;
		}
	}

	public class UserEventMessage : EventMessage
	{
		public User User { get; set; }

		public Guid Device { get; set; }

		public string DeviceName { get; set; }
		
		public Data.ServiceEvent Event { get; set; }

		/// <summary>
		/// The caller column reads "name (deviceName)" and the text is the event's ToString, so
		/// user and evnt must both be non-null.
		/// </summary>
		public UserEventMessage(User user, Guid device, string deviceName, Data.ServiceEvent evnt) : base(String.Format("{0} ({1})", user.Name, deviceName) , evnt.ToString())
		{
			User = user;
			Device = device;
			DeviceName = deviceName;
			Event = evnt;
		}
	}
}
