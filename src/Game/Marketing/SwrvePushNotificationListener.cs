/*
 * Forwards push notifications, both received and opened, to OnPushNotification when their "data"
 * entry is a string. Otherwise it logs an error and the whole payload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObleNia.Types;
using UnityEngine;

namespace Game.Marketing
{
	public class SwrvePushNotificationListener : SwrveUnity.ISwrvePushNotificationListener
	{
		private const string DataKeyName = "data";

		public static readonly UnityEventString OnPushNotification = new UnityEventString();

		public void OnNotificationReceived(Dictionary<string, object> notificationJson)
		{
			HandleData(notificationJson);
		}

		public void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson)
		{
			HandleData(notificationJson);
		}

		private static void HandleData(IDictionary dict)
		{
			object data = dict.Contains(DataKeyName) ? dict[DataKeyName] : null;
			if (data == null)
			{
				Debug.LogErrorFormat("Push notification without '{0}' key!", DataKeyName);
				LogDictionary(dict);
			}
			else
			{
				string str = data as string;
				if (str == null)
				{
					Debug.LogErrorFormat("Push notification: '{0}' key is not a string!", DataKeyName);
					LogDictionary(dict);
				}
				else
				{
					// The "gift?" prefix is prepended so that listeners receive the payload as a
					// gift link string.
					OnPushNotification.Invoke("gift?" + str);
				}
			}
		}

		private static void LogDictionary(IDictionary dict)
		{
			// Logs every key with its value's ToString.
			foreach (object key in dict.Keys)
				Debug.LogFormat("key: {0}, value: {1}", key.ToString(), dict[key].ToString());
		}
	}
}
