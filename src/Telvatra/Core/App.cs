namespace Telvatra.Core
{
  public class App
  {
    public App()
    {
    }

    public static void SetBadgeCount(int badgeCount)
    {
#if UNITY_ANDROID // android
      var appBadger = new UnityEngine.AndroidJavaClass("me.leolin.shortcutbadger.ShortcutBadger");
      var applyCount = UnityEngine.AndroidJNI.GetStaticMethodID(appBadger.GetRawClass(), "applyCount", "(Landroid/content/Context;I)Z");

      UnityEngine.AndroidJNI.CallStaticBooleanMethod(appBadger.GetRawClass(), applyCount, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(new object[2] {
          Telvatra.Core.AppInfo.GetCurrentActivity(), badgeCount
      }));
#endif
    }
  }
}
