using System;
using System.Collections.Generic;
using DataModel.Data;
using DataModel.Model;



namespace DataModel.Messaging
{
	/// <summary>
	/// Event message send by the CarsSocket
	/// </summary>
	public class CarsSocketEventMessage : WorkerMessage
	{
		public CarsSocketEventType EventType { get; set; }

		public override string ToString()
		{
			return String.Format("{0} - {1}", base.ToString(), EventType.ToString());
		}


		/// <summary>
		/// The event type is the only payload; what changed must be fetched from the cached data.
		/// </summary>
		public CarsSocketEventMessage(CarsSocketEventType type)
		{
			EventType = type;
		}


		public enum CarsSocketEventType
		{
			LoggedIn,
			LoginFailed,
			LocationUpdate,
			AlarmUpdate,
			UserUpdate,
			WorkOrderUpdate,
			CauseUpdate
		}
	}


	/// <summary>
	/// message sent by the CarsDataQueue when new data is downloaded from the server and applied to the cached objects
	/// </summary>
	public class CarsDataUpdateEventMessage<T> : WorkerMessage
	{
		public DataChanges<T> Changes { get; set; }
		/// <summary>
		/// Leaves Changes null, so receivers must check it before reading items.
		/// </summary>
		public CarsDataUpdateEventMessage()
		{
		}
		/// <summary>
		/// A single change is always recorded as an updated item, never as an addition or removal.
		/// </summary>
		public CarsDataUpdateEventMessage(T change)
		{
			Changes = new DataChanges<T>();
			Changes.UpdatedItems.Add(change);
		}
		public CarsDataUpdateEventMessage(List<T> changes)
		{
			Changes = new DataChanges<T>(changes);			
		}
		public CarsDataUpdateEventMessage(DataChanges<T> changes)
		{
			Changes = changes;
		}
	}

	public class CarsNotifyEventMessage : WorkerMessage
	{
		
		public string UserName { get; set; }

		public int CarsAlarmId { get; set; }

		public int CarsLocationId { get; set; }

		/// <summary>
		/// Argument order is user, alarm id, then location id, and the two ints are easy to swap.
		/// </summary>
		public CarsNotifyEventMessage(string user, int alarm, int location)
		{
			UserName = user;
			CarsAlarmId = alarm;
			CarsLocationId = location;
		}
	}

    /// <summary>
    /// Carries no data; receiving this message type is itself the signal.
    /// </summary>
    public class CarsProcessUpdateEventMessage : WorkerMessage
    {
    }


    // a data change of a YPStationScreen that can be of interesst to other services and patterns.
    public class CarsProcessDataResponseMessage : WorkerMessage
    {
        public Location Location { get; set; }
        public YPStationScreen Screen { get; set; }


        public CarsProcessDataResponseMessage(Location location, YPStationScreen screen)
        {
            Location = location;
            Screen = screen;
        }
	}
}
