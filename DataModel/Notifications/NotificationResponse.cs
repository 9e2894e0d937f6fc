/*
 * Holds a push notification result, where setting NotificationStatus also derives the typed
 * Response from the status text.
 */
namespace DataModel.Notifications
{
    public class NotificationResponse
    {
        public enum NotificationResponseType
        {
            Recieved, Suppressed, TempDisconnected, Disconnected, Failed
        }

        string _NotificationStatus;
        public string NotificationStatus
        {
            get { return _NotificationStatus; }
            // Only the exact strings "Recieved" and "Suppressed" change Response. Any other value,
            // including null, leaves Response as it was, and it starts at Recieved, the enum's
            // zero value.
            set
            {
                _NotificationStatus = value;
                switch (NotificationStatus)
                {
                    case "Recieved":
                        Response = NotificationResponseType.Recieved;
                        break;
                    case "Suppressed":
                        Response = NotificationResponseType.Suppressed;
                        break;
                }
            }
        }

        public string ChannelStatus { get; set; }
        public string ConnectionStatus { get; set; }
        public NotificationResponseType Response { get; set; }


        public bool IsNewTokenRequested { get; set; }

        public NotificationResponse()
        {
            IsNewTokenRequested = false;
        }
    }
}
