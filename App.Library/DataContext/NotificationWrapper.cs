/*
 * Relays notification events to subscribers: callers raise the received and task-finished events
 * through the two Notify methods, which do nothing when no handler is attached.
 */
namespace App.DataContext
{
    public class NotificationWrapper
    {
        public enum ConnectedType
        {
            Background, Foreground, ForegroundNotConnected, BackgroundNotConnected
        };

        public delegate void NotificationRecieved();
        public delegate void NotificationTaskFinished(string args);
        public event NotificationRecieved OnNotificationRecieved;
        public void NotifyNotificationRecieved() { if (OnNotificationRecieved != null) OnNotificationRecieved(); }
        public event NotificationTaskFinished OnNotificationTaskFinished;
        public void NotifyNotificationTaskFinished(string args) { if (OnNotificationTaskFinished != null) OnNotificationTaskFinished(args); }
    }
}
