/*
 * Turns alarm data into toast, tile and badge calls. ShowTileAndBadge always sets the badge count
 * first, then clears the tile when no alarm is given or shows the alarm's time and text.
 */
using DataLibrary.Common;
using DataModel.Common;
using DataModel.Model;
using System;

namespace DataLibrary.Notifications
{
    public static class LocalNotification
    {
        public static void ShowToast(Alarm alarm)
        {
            // The alarm and its Root must be non-null, because their members are read directly.
            ShowToast(alarm.ID, alarm.Root.Text, alarm.DescentName);
        }

        public static void ShowToast(Guid alarmId, string alarmText, string callerText)
        {
        }

        public static void ShowTileAndBadge(int count, Alarm alarm)
        {
            ShowBadge(count);
            if (alarm == null)
            {
                ClearTile();
            }
            else
            {
                // The second tile line has the form "DescentName : RootText".
                ShowTile(alarm.State.Time.ToTimeString(), $"{alarm.DescentName} : {alarm.Root.Text}");
            }
        }

        public static void ShowTile(string text1, string text2)
        {
        }

        public static void ClearTile()
        {
        }

        public static void ClearBadge()
        {
        }

        public static void ShowBadge(int number)
        {
        }
    }
}
