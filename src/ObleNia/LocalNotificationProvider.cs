/*
 * Schedules and cancels Android local notifications around application pause. Initialize must be
 * called once to subscribe; a second call logs an error and does nothing. On pause the Lua
 * function extern_OnScheduleLocalNotifications is called, and on resume every pending notification
 * is cancelled.
 */
using ObleNia.Types;
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia
{
    public static class LocalNotificationProvider
    {
        private static bool _initialized = false;
        
        public static void Initialize()
        {
            if (_initialized)
            {
                Debug.LogError("LocalNotificationProvider already initialized!");
                return;
            }
            _initialized = true;

            AppGlobal.OnApplicationPause.AddListener(OnApplicationPause);
        }
        
        public static void RequestPermission()
        {

        }

        /// <summary>
        /// The notification title is the application's product name, and its id comes from
        /// IdFactory.NextId.
        /// </summary>
        public static void Schedule(string text, int time)
        {
			var notif = new AndroidNotificationBuilder(SA.Common.Util.IdFactory.NextId, Application.productName, text, time);
			AndroidNotificationManager.Instance.ScheduleLocalNotification(notif);
		}
        
        public static void CancelAllNotifications()
        {
			AndroidNotificationManager.Instance.CancelAllLocalNotifications();
		}
        
        /// <summary>
        /// flag is true when the application pauses and false when it resumes.
        /// </summary>
        private static void OnApplicationPause(bool flag)
        {
            if (flag)
            {
                var scriptHelper = LuaAppScriptReflection.LuaHelper;
                // With no Lua helper available, nothing is scheduled on pause.
                if (scriptHelper != null)
                {
                    scriptHelper.CallFunction("extern_OnScheduleLocalNotifications");
                }
            }
            else
            {
                CancelAllNotifications();
            }
        }
    }
}
