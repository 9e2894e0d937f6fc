/*
 * Defines the data-contract messages exchanged with a service, all rooted in ServiceMessage and
 * split into events, requests and responses. ServiceMessage carries a MessageType and, on first
 * read, records its own runtime type in ServiceType; its JSON form goes through
 * ServiceMessageConverter. A request can hold a completion callback, either a plain Action or an
 * async Func, and HandleResponse runs it when a reply arrives. Dynamic requests and responses keep
 * a ServiceObject in Data, which callers fill through Create. A response sets RequestID to the
 * request's ID so the two can be paired, and ServiceError adds an error kind to such a response.
 */
using DataModel.Common;
using DataModel.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace DataModel.Data
{
	/// <summary>
	/// Root type of all events send by a service
	/// </summary>
	[DataContract]
	public abstract class ServiceEvent : ServiceMessage
	{
		protected ServiceEvent()
		{

		}
	}

	/// <summary>
	/// Event send by a service that logs a exeption event, should be caught when an possible expieption can occur.
	/// </summary>
	[DataContract]
	public class ServiceExceptionEvent : ServiceEvent
	{

		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public string StackTrace { get; set; }

		public ServiceExceptionEvent()
		{
		}

		/// <summary>
		/// Copies the exception's runtime type name, message and stack trace into plain strings, so
		/// the event can be serialized without the Exception object.
		/// </summary>
		public ServiceExceptionEvent(Exception e)
		{
			Type = e.GetType().ToString();
			Message = e.Message;
			StackTrace = e.StackTrace;
		}

		public override string ToString()
		{
			// Bars mark where the stack trace starts and ends, since it can span several lines.
			return String.Format("Exception {0}: {1} stack |{2}|", Type, Message, StackTrace);
		}
	}

	[DataContract]
	public class ServiceScriptExceptionEvent : ServiceExceptionEvent
	{
		[DataMember]
		public string Script { get; set; }
		[DataMember]
		public string ComponentName { get; set; }
		[DataMember]
		public string FormName { get; set; }

		public ServiceScriptExceptionEvent()
		{

		}
		/// <summary>
		/// base(e) fills Type, Message and StackTrace before the component, form and script are
		/// stored.
		/// </summary>
		public ServiceScriptExceptionEvent(Exception e, string component, string form, string script) : base(e)
		{
			ComponentName = component;
			FormName = form;
			Script = script;
		}

		public override string ToString()
		{
			// Appends the location to the base text, e.g. "Exception X: msg stack |...| in
			// Pump:Main script |...|".
			return string.Format("{0} in {1}:{2} script |{3}|", base.ToString(), ComponentName, FormName, Script);
		}
	}


	/// <summary>
	/// Root type of all messages send by a service.
	/// </summary>
	[JsonConverter(typeof(ServiceMessageConverter))]
	[DataContract]
	public abstract class ServiceMessage : Base
	{
		[DataContract]
		public enum ServiceMessageType
		{
			[EnumMember]StatusUpdate, 
			[EnumMember]Action, 
			[EnumMember]DataTransfer
		}

		/// <summary>
		/// This property has no DataMember attribute, so data-contract serialization leaves it out.
		/// </summary>
		public ServiceMessageType MessageType { get; set; }
		private Type _ServiceType = null;
		/// <summary>
		/// This is a private data member that takes its value from GetType() the first time it is
		/// read. When it is serialized, it therefore holds the concrete subclass, such as
		/// ServiceError rather than ServiceMessage.
		/// </summary>
		[DataMember]
		private Type ServiceType
		{
			get
			{
				if (_ServiceType == null)
				{
					this.ServiceType = this.GetType();
				}
				return _ServiceType;
			}
			set
			{
				_ServiceType = value;
			}
		}

		protected ServiceMessage()
		{
				
		}
	}


	/// <summary>
	/// a service request that contains a dynamic object
	/// </summary>
	[DataContract]
	public class ServiceDynamicRequest : ServiceRequest, IServiceDynamicMessage
	{
		[DataMember]
		public dynamic Data { get; set; }

		public ServiceDynamicRequest() : base()
		{

		}
		public ServiceDynamicRequest(Action<ServiceMessage> whenDone) : base(whenDone)
		{

		}

		/// <summary>
		/// Each call replaces Data with a new ServiceObject before the callback fills it, so
		/// anything set by an earlier call is lost. It returns this, so the filled request can be
		/// passed on at once.
		/// </summary>
		public ServiceMessage Create(Action<dynamic> func)
		{
			Data = new ServiceObject();
			func(this.Data);
			return this;
		}

		/// <summary>
		/// PayLoad has no DataMember attribute and is left null here, whereas the response
		/// constructor creates one.
		/// </summary>
		public dynamic PayLoad { get; set; }

		
	}

	/// <summary>
	/// a service response that contains dynamic object
	/// </summary>
	[DataContract]
	public class ServiceDynamicResponse : ServiceResponse, IServiceDynamicMessage
	{

		/// <summary>
		/// Data and PayLoad both start as empty ServiceObjects, so Create can fill Data without
		/// creating it first.
		/// </summary>
		public ServiceDynamicResponse() : base()
		{
			Data = new ServiceObject();
			PayLoad = new ServiceObject();
		}

		/// <summary>
		/// Pairs the reply with its request through the request's ID, and sets MessageType to
		/// Action whatever type the request had.
		/// </summary>
		public ServiceDynamicResponse(ServiceMessage request) : this()
		{
			RequestID = request.ID;
			MessageType = ServiceMessageType.Action;
		}

		[DataMember]
		public dynamic Data { get; set; }

		public dynamic PayLoad { get; set; }

		/// <summary>
		/// Unlike the request's Create, this one fills the existing Data, so repeated calls add to
		/// it.
		/// </summary>
		public ServiceMessage Create(Action<dynamic> func)
		{
			func(Data);
			return this;
		}

	}

	/// <summary>
	/// a error response
	/// </summary>
	[DataContract]
	public class ServiceError : ServiceDynamicResponse
	{

		[DataMember]
		public ServiceErrorType ErrorType { get; set; }

		/// <summary>
		/// ErrorType stays at its default, NotImplemented, the first enum member. The implicit
		/// base() call still creates Data and PayLoad.
		/// </summary>
		public ServiceError()
		{

		}
		public ServiceError(ServiceMessage request, ServiceErrorType type) : base(request)
		{
			ErrorType = type;
		}

		[DataContract]
		public enum ServiceErrorType
		{
			[EnumMember]NotImplemented,
			[EnumMember]InvalidDomain,
			[EnumMember]InvalidGuid,
			[EnumMember]InvalidProperty,
			[EnumMember]EmptyResult,
			[EnumMember]FatalException,
			[EnumMember]ErrorInResult
		}
	}

	/// <summary>
	/// a request from a user to a service with an action performed on its return
	/// </summary>
	[DataContract]
	public class ServiceRequest : ServiceMessage
	{
		/// <summary>
		/// The callback is held as dynamic, so one slot can take either an Action or a Func
		/// returning Task.
		/// </summary>
		private dynamic _WhenDone { get; set; }
		private dynamic WhenDone
		{
			get
			{
				return _WhenDone;
			}
			set
			{
				// Any assignment sets the flag, even a null one; HandleResponse then finds neither
				// delegate type and does nothing.
				_WhenDone = value;
				HasActionWhenDone = true;
			}
		}

		public bool HasActionWhenDone { get; set; }

		public ServiceRequest()
		{
			HasActionWhenDone = false;
		}

		/// <summary>
		/// this() runs first and clears the flag, then SetResponseAction sets it again, so this
		/// order leaves HasActionWhenDone true.
		/// </summary>
		public ServiceRequest(Action<ServiceMessage> whenDone) : this()
		{
			SetResponseAction(whenDone);
			MessageType = ServiceMessageType.Action;
		}

		public void SetAsyncResponseAction(Func<ServiceMessage, Task> whenDone)
		{
			WhenDone = whenDone;
		}

		public void SetResponseAction(Action<ServiceMessage> whenDone)
		{
			WhenDone = whenDone;
		}

		/// <summary>
		/// The async Func is checked first and awaited. A sync Action is called inline. With no
		/// callback, or a value of another type, the returned task completes without doing
		/// anything.
		/// </summary>
		public async Task HandleResponse(ServiceMessage response)
		{
			if (HasActionWhenDone)
			{
				if (WhenDone is Func<ServiceMessage, Task>)
				{
					await (WhenDone as Func<ServiceMessage, Task>)(response);
				}
				else if (WhenDone is Action<ServiceMessage>)
				{
					(WhenDone as Action<ServiceMessage>)(response);
				}
			}
		}
	}

	/// <summary>
	/// a request to cancel another request by its id
	/// </summary>
	[DataContract]
	public class ServiceCancelRequest : ServiceRequest
	{
		/// <summary>
		/// Identifies the request to cancel. This message's own ID is separate from it.
		/// </summary>
		[DataMember]
		public Guid RequestID { get; set; }

		public ServiceCancelRequest()
		{

		}
		/// <summary>
		/// No callback is set here, so HasActionWhenDone stays false.
		/// </summary>
		public ServiceCancelRequest(Guid requestID)
		{
			RequestID = requestID;
		}
	}
	

	[DataContract]
	public abstract class ServiceUserDataRequest : ServiceRequest
	{
		protected ServiceUserDataRequest()
		{
		}
	}

	[DataContract]
	public class ServiceUserGetNotificationRequest : ServiceUserDataRequest
	{
		[DataMember]
		public Guid NotificationID { get; set; }

		public ServiceUserGetNotificationRequest()
		{

		}
		public ServiceUserGetNotificationRequest(Guid id)
		{
			NotificationID = id;
		}
	}

	[DataContract]
	public class ServiceRequestUserInfo: ServiceUserDataRequest
	{
		public ServiceRequestUserInfo()
		{
		}
	}

	[DataContract]
	public class ServiceRequestLocations : ServiceUserDataRequest
	{
		public ServiceRequestLocations()
		{
		}
	}

	[DataContract]
	public class ServiceRequestWorkOrders : ServiceUserDataRequest
	{
		public ServiceRequestWorkOrders()
		{
		}
	}

	[DataContract]
	public class ServiceRequestAlarms : ServiceUserDataRequest
	{
		public ServiceRequestAlarms()
		{
		}
	}

	[DataContract]
	public class ServiceRequestNewAlarms : ServiceUserDataRequest
	{
		public ServiceRequestNewAlarms()
		{
		}
	}

	[DataContract]
	public class ServiceRequestPartAlarms : ServiceUserDataRequest
	{
		[DataMember]
		public Guid Latest { get; set; }
		[DataMember]
		public int Max { get; set; }
		public ServiceRequestPartAlarms()
		{
		}
	}

	[DataContract]
	public class ServiceRequestPartTypedAlarms : ServiceRequestPartAlarms
	{
		[DataMember]
		public List<AlarmState.AlarmStateType> Filter;

		/// <summary>
		/// Filter starts empty, so ToString can walk it even when no filter has been added.
		/// </summary>
		public ServiceRequestPartTypedAlarms()
		{
			Filter = new List<AlarmState.AlarmStateType>();
		}

		/// <summary>
		/// Each filter name gets one space on each side, so two filters appear after the base text
		/// as " A  B ", with two spaces between them.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(base.ToString());
			foreach (var item in Filter)
			{
				builder.Append(string.Format(" {0} ", item.ToString()));
			}

			return builder.ToString();
		}
	}

	[DataContract]
	public class ServiceRequestPartLocationAlarms : ServiceRequestPartTypedAlarms
	{
		[DataMember]
		public Guid LocationID { get; set; }

		public ServiceRequestPartLocationAlarms()
		{
		}
		/// <summary>
		/// The implicit base() call still runs the parent constructor, so Filter exists here too.
		/// </summary>
		public ServiceRequestPartLocationAlarms(Guid location)
		{
			LocationID = location;
		}
	}

	[DataContract]
	public class ServiceRequestLocationAlarms : ServiceUserDataRequest
	{
		public ServiceRequestLocationAlarms()
		{
		}
	}





	[DataContract]
	public abstract class ServiceGlobalDataRequest : ServiceRequest
	{
		protected ServiceGlobalDataRequest()
		{
		}
	}
}
