/*
 * Builds the payloads sent to devices: tiles that summarise alarms, toasts, raw string values and
 * badge counts, each with a destination device list from BaseNotification. The list-based tile
 * builder picks one representative alarm, fills the tile from it through the single-alarm overload
 * and colours it by alarm type. If no alarm fits, it falls back to a count-only tile.
 */
using DataModel.Common;
using DataModel.Data;
using DataModel.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataModel.Notifications
{

    public abstract class BaseNotification : Base
    {
        public List<Device> Destinations { get; set; }

        /// <summary>
        /// Stores the given list reference itself, so later changes to that list show up here.
        /// </summary>
        public void SetDestinations(List<Device> destinations)
        {
            this.Destinations = destinations;
        }
    }

    public class TileNotification : BaseNotification
    {
        public string WideContent1 { get; set; }
        public string WideContent2 { get; set; }
        public string WideContent3 { get; set; }

        public string BackgroundColor { get; set; }

        public int Count { get; set; }

        public string Title { get; set; }

        public bool HasWideContent1 => !string.IsNullOrEmpty(WideContent1);
        public bool HasWideContent2 => !string.IsNullOrEmpty(WideContent2);
        public bool HasWideContent3 => !string.IsNullOrEmpty(WideContent3);

        /// <summary>
        /// True only when all three wide lines are non-empty; a tile from the count-only overload
        /// has none of them.
        /// </summary>
        public bool HasContent => HasWideContent1 && HasWideContent2 && HasWideContent3;

        /// <summary>
        /// The three lines come from the caller name and from the alarm's current state text and
        /// time. The time is written as long date plus short time in the current culture.
        /// BackgroundColor and Title stay unset.
        /// </summary>
        public static TileNotification Generate(Alarm message, string caller, int count)
        {
            var notification = new TileNotification();

            notification.WideContent1 = caller;
            notification.WideContent2 = message.State.Text;
            notification.WideContent3 = message.State.Time.ToLongDateString() + " " + message.State.Time.ToShortTimeString();


            notification.Count = count;

            return notification;
        }
        public static TileNotification Generate(int count)
        {
            var notification = new TileNotification();

            notification.Count = count;

            return notification;
        }

        /// <summary>
        /// Sorts by current state time, newest first, and picks the newest Active alarm, else the
        /// newest Confirmed one. Example: Solved (newest), Confirmed, Active (oldest) yields the
        /// Active alarm with Count 3, because Count is the whole list size, not just the matching
        /// alarms.
        /// </summary>
        public static TileNotification Generate(System.Collections.Generic.List<Alarm> messageList)
        {
            TileNotification notification = null;

            List<Alarm> messages = messageList.OrderByDescending(message => message.State.Time).ToList();

            Alarm message = null;
            if (messages.Count > 0)
            {
                message = messages.FirstOrDefault(x => x.State.Type == AlarmState.AlarmStateType.Active);
                if (message == null)
                    message = messages.FirstOrDefault(x => x.State.Type == AlarmState.AlarmStateType.Confirmed);
            }

            if (message != null)
            {
                notification = Generate(message, message.DescentName, messages.Count());

                // Alarm, ALARM and Fire share one value and get red, and Warning gets blue; the
                // default case also gives red.
                switch (message.Type)
                {
                    case Alarm.AlarmType.Alarm:
                        notification.BackgroundColor = InterfaceColor.YP_RED;
                        break;

                    case Alarm.AlarmType.Warning:
                        notification.BackgroundColor = InterfaceColor.YP_BLUE;
                        break;

                    default:
                        notification.BackgroundColor = InterfaceColor.YP_RED;
                        break;
                }


            }
            else
            {
                // With no Active or Confirmed alarm, including an empty list, the tile has only
                // the count.
                notification = TileNotification.Generate(messages.Count());
            }

            return notification;
        }


        public override string ToString()
        {
            return "Tile Notification" + Environment.NewLine + "-- Content1 " + WideContent1 + Environment.NewLine + "-- Content2 " + WideContent2 + Environment.NewLine + "-- Content3 " + WideContent3 + Environment.NewLine + "-- Background " + BackgroundColor + Environment.NewLine + "-- Count " + Count + Environment.NewLine + "-- Title " + Title + Environment.NewLine;
        }
    }

    public class ToastNotification : BaseNotification
    {
        public bool ContainsID = false;
        public string Text1 { get; set; }
        public string Text2 { get; set; }

        Guid _AlarmID { get; set; }
        /// <summary>
        /// Setting AlarmID also sets ContainsID, so ContainsID tells whether an ID was ever
        /// assigned, even Guid.Empty.
        /// </summary>
        public Guid AlarmID { get { return _AlarmID; } set { _AlarmID = value; ContainsID = true; } }

        public override string ToString()
        {
            return "Toast Notification" + Environment.NewLine + "-- Text1 " + Text1 + Environment.NewLine + "-- Text2 " + Text2 + Environment.NewLine;
        }
    }

    public class RawNotification : BaseNotification
    {
        public string Value { get; set; }
        public RawNotification(string value)
        {
            Value = value;
        }


        public static RawNotification GenerateStation()
        {
            return new RawNotification("New Stations!");
        }


        public static RawNotification GenerateMessage()
        {
            return new RawNotification("New Messages!");
        }


        /// <summary>
        /// The raw value is the message ID as text.
        /// </summary>
        public static RawNotification GenerateFromMessage(ServiceMessage msg)
        {
            return new RawNotification(msg.ID.ToString());
        }


        public override string ToString()
        {
            return "Raw Notification" + Environment.NewLine + "-- Value " + Value + Environment.NewLine;
        }
    }

    public class BadgeNotification : BaseNotification
    {
        public int Count { get; set; }

        public static BadgeNotification Generate(int count)
        {
            var notification = new BadgeNotification();
            notification.Count = count;

            return notification;
        }
    }
}
