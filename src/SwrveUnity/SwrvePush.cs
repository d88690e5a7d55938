using System.Collections.Generic;
using UnityEngine;
using SwrveUnity.Helpers;

namespace SwrveUnity
{
    // Interface to listen for incoming push notifications.
    public interface ISwrvePushNotificationListener
    {
        /// <summary>
        /// Both receive the notification payload as a dictionary.
        /// </summary>
        void OnNotificationReceived(Dictionary<string, object> notificationJson);
        void OnOpenedFromPushNotification(Dictionary<string, object> notificationJson);
    }

    /// <summary>
    /// The names of the different providers for android push notification.
    /// </summary>
    public enum AndroidPushProvider
    {
        /// <summary>
        /// NONE is last, with value 2.
        /// </summary>
        GOOGLE_GCM,   // Google GCM
        AMAZON_ADM,   // Amazon device messaging
        NONE
    }
}
