// Stands in for the studio's local-notification Java plugin (com.weldator.pushnotifications.ZendaRens), reached through
// AndroidJavaObject: the device keeps what is scheduled until it is cancelled.
using System.Collections.Generic;

namespace com.weldator.pushnotifications
{
	public class ZendaRens
	{
		public class Notification
		{
			public string action;
			public string body;
			/// <summary>Fire time, milliseconds since 1970-01-01.</summary>
			public long time;
		}

		/// <summary>What is scheduled now, and what was cancelled (readable by tests).</summary>
		public static readonly List<Notification> Scheduled = new List<Notification>();
		public static readonly List<Notification> Cancelled = new List<Notification>();

		public void ScheduleLocalNotification(string action, string body, long time)
		{
			Scheduled.Add(new Notification { action = action, body = body, time = time });
		}

		public void CancelAllLocalNotifications()
		{
			Cancelled.AddRange(Scheduled);
			Scheduled.Clear();
		}
	}
}
