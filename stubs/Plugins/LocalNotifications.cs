/*
 * Stand-in for the device's local notifications: permission is granted; what the game schedules is printed and kept.
 */
using System;
using System.Collections.Generic;

namespace LocalNotifications
{
    public class ScheduledNotification
    {
        public int Id;
        public string Title;
        public string Text;
        public DateTime FireTimeUtc;
    }

    public static class NotificationCenter
    {
        static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        static int nextId = 1;

        public static bool PermissionGranted
        {
            get { return true; }
        }

        public static bool NotificationsEnabled
        {
            get { return true; }
        }

        public static List<ScheduledNotification> Scheduled
        {
            get { return scheduled; }
        }

        public static void RequestPermission(Action<bool> _callback)
        {
            _callback(true);
        }

        public static int Schedule(string _title, string _text, DateTime _fire_time_utc)
        {
            // Scheduled notifications never fire here: each stays in Scheduled until CancelAll,
            // and ids count up from 1 for the whole process.
            var notification = new ScheduledNotification { Id = nextId++, Title = _title, Text = _text, FireTimeUtc = _fire_time_utc };
            scheduled.Add(notification);
            UnityEngine.Debug.Log("[Notifications] scheduled #" + notification.Id + " at " + _fire_time_utc.ToString("yyyy-MM-dd HH:mm:ss") + " UTC: " + _title + " / " + _text);
            return notification.Id;
        }

        public static void CancelAll()
        {
            scheduled.Clear();
            UnityEngine.Debug.Log("[Notifications] all cancelled");
        }
    }
}
