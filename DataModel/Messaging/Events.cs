using System;



namespace DataModel.Messaging
{
	/// <summary>
	/// Event message indicating a new device has logged in.
	/// </summary>
	public class DeviceLoginEventMessage : WorkerMessage
	{
		public DataModel.Model.Device Device { get; set; }
		public string Reason { get; set; }

		public DeviceLoginEventMessage(Guid sender, DataModel.Model.Device device, string reason)
		{
			Sender = sender;
			Device = device;
			Reason = reason;
		}

		public override string ToString()
		{
			// Device must be non-null here, otherwise formatting the message throws.
			return String.Format("{0} - {1} ({2}) > {3}", base.ToString(), Device.Name, Device.Version, Reason);
		}
	}

	/// <summary>
	/// Event message indicating a device has logged out.
	/// </summary>
	public class DeviceLogoutEventMessage : WorkerMessage
	{
		/// <summary>
		/// Only the sender is set; it identifies which device logged out.
		/// </summary>
		public DeviceLogoutEventMessage(Guid sender)
		{
			Sender = sender;
		}
	}


	/// <summary>
	/// Event message indicating new data has arrived.
	/// </summary>
	public class UserDataUpdateEventMessage : WorkerMessage
	{
		public DataUpdateEventType Type { get; set; }
		
		/// <summary>
		/// Leaves Type at Locations, the zero value, until it is set.
		/// </summary>
		public UserDataUpdateEventMessage()
		{
		}

		public UserDataUpdateEventMessage(DataUpdateEventType type)
		{
			Type = type;
		}

		public override string ToString()
		{
			return String.Format("{0} - {1}", base.ToString(), Type.ToString());
		}


		public enum DataUpdateEventType
		{
			Locations,
			Alarms,
			NewAlarms,
			Workorders,
		}

	}

}
