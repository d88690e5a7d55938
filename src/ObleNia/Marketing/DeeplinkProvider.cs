using JetBrains.Annotations;
using ObleNia.Types;
using UnityEngine;

namespace ObleNia.Marketing
{
	/// <summary>
	/// Provides the app launch deeplink. In addition DeeplinkProvider sends new deeplink through OnDeepLinkEvent, when App entered to focus.
	/// </summary>
	[DisallowMultipleComponent]
	[UsedImplicitly]
	public class DeeplinkProvider : MonoBehaviour
	{
		#region Static fields and properties

		private static DeeplinkProvider _instance;

		private static string _launchDeeplink;
		private static UnityEventString _onDeepLinkEvent;

		public static bool Active => _instance != null;

		public static string LaunchDeeplink
		{
			get { return CheckInstance() ? _launchDeeplink : null; }
			private set { _launchDeeplink = value; }
		}

		public static UnityEventString OnDeepLinkEvent
		{
			get { return CheckInstance() ? _onDeepLinkEvent : null; }
			private set { _onDeepLinkEvent = value; }
		}

		#endregion

		#region Unity messages

		protected void Awake()
		{
			if (_instance != null)
			{
				Debug.LogErrorFormat("Only one instance of '{0}' allowed!", GetType());
				return;
			}

			_instance = this;

			OnDeepLinkEvent = new UnityEventString();

			// Get the first app launch deeplink.
			LaunchDeeplink = GetLaunchUri();
		}

		#endregion

		#region Private functions

		private static void CallOnDeepLinkEvent(string deeplink)
		{
			if (string.IsNullOrEmpty(deeplink))
				return;

			LaunchDeeplink = deeplink;

			OnDeepLinkEvent.Invoke(deeplink);
		}

		/// <returns><c>true</c>, if instance is inited, otherwise print an error and return <c>false</c>.</returns>
		private static bool CheckInstance()
		{
			if (_instance != null)
				return true;

			Debug.LogError("Component 'DeeplinkProvider' isn't attached to any gameobject or not initialized yet!");
			return false;
		}

		protected void OnApplicationPause(bool pause)
		{
			if (!pause)
				CallOnDeepLinkEvent(GetLaunchUri());
		}

		private static string GetLaunchUri()
		{
#if UNITY_EDITOR
			string uri = UnityEditor.EditorPrefs.GetString("deeplinktest");

			if (!string.IsNullOrEmpty(uri))
				UnityEditor.EditorPrefs.SetString("deeplinktest", string.Empty);
#else
			string uri = null;
			
			using (AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject ajo = ajc.GetStatic<AndroidJavaObject>("currentActivity"))
			using (AndroidJavaObject intent = ajo.Call<AndroidJavaObject>("getIntent"))
			{
				if (intent != null)
				{
					using (AndroidJavaObject uriObject = intent.Call<AndroidJavaObject>("getData"))
					{
						if (uriObject != null)
							uri = uriObject.Call<string>("toString");
					}
					ajo.Call("setIntent", null);
				}
			}
#endif
			return uri;
		}

		#endregion
	}
}
