using UnityEngine;

namespace Telvatra.Core
{
    public static class AppInfo
    {
        /// <summary>
        /// The Android activity the player runs in.
        /// </summary>
        public static AndroidJavaObject GetCurrentActivity()
        {
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                return unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }
    }
}
