/*
 * Static front for an Android Java object that schedules and cancels local notifications. Awake
 * creates that object, and so does Instance when it has to add the component itself. The static
 * methods assume the object already exists.
 */
using UnityEngine;
using System;

public class ZendaRen : MonoBehaviour {

	static AndroidJavaObject jaObNotify;
	static ZendaRen _instance;

	public class MTNotification {
		public DateTime fireDate;
		public string alertAction;
		public string alertBody;
	};

	static ZendaRen Instance()
	{
		if (!_instance)
		{
			// check if a ZendaRen is already available in the scene graph
			_instance = FindObjectOfType(typeof(ZendaRen)) as ZendaRen;
			
			// nope, create a new one
			if (!_instance && Application.isPlaying)
			{
				_instance = GameManager.GetManagerObject ().AddComponent<ZendaRen>();
				jaObNotify = new AndroidJavaObject ("com.weldator.pushnotifications.ZendaRens");
			}
		}
		
		return _instance;
	}

	void Awake()
	{
		_instance = this;
		jaObNotify = new AndroidJavaObject ("com.weldator.pushnotifications.ZendaRens");
	}

	public static void CancelAllLocalNotifications()
	{
		jaObNotify.Call ("CancelAllLocalNotifications");
	}

	public static void ScheduleLocalNotification(MTNotification _notif)
	{
		// Milliseconds since the Unix epoch, e.g. a fireDate one day after the epoch gives
		// 86400000.
		long mTime = Convert.ToInt64(( _notif.fireDate - new DateTime(1970, 1, 1)).TotalMilliseconds);
		jaObNotify.Call ("ScheduleLocalNotification", _notif.alertAction, _notif.alertBody, mTime);
	}
}
