/*
 * Wraps the Facebook Unity SDK behind static methods and static events. Init starts the SDK, and
 * once initialization succeeds OnInitComplete creates the single Instance. That Instance's
 * FacebookProfile reports login, login error, cancel and fetch results through private static
 * handlers, which re-raise them as the public events. Login, Logout, Fetch and Share do nothing
 * until the Instance exists. A one-shot flag set by Init requests the user's profile fields right
 * after init if a session already exists, or after the next successful login, then logs them,
 * sends them to statistics and notifies Lua.
 */
using System;
using System.Text;

using Facebook.Unity;
using static ObleNia.LuaAppScriptReflection;
using Game.Analytics;

namespace ObleNia.Social {

	/// <summary>
	/// Обертка для Facebook Unity SDK
	/// </summary>
	public class Facebook {

		/// <summary>
		/// Событие вызывается при инициализации Facebook Unity SDK<br/>
		/// Вызовет метод {Instance = new Facebook()} если все хорошо
		/// </summary>
		public static event Action<bool> OnInitEvent;

		/// <summary>
		/// Событие вызывается при скрытии или показе Unity
		/// </summary>
		public static event Action<bool> OnApiEvent;

		/// <summary>
		/// Событие вызывается когда был репост фоточки
		/// </summary>
		public static event Action<bool, String> OnShareEvent;

		/// <summary>
		/// Событие вызывается после успешной авторизации в Facebook
		/// </summary>
		public static event Action<IProfile> OnAuthEvent;

		/// <summary>
		/// Событие вызывается в случае ошибки авторизации в Facebook
		/// </summary>
		public static event Action<string> OnAuthEventError;

		/// <summary>
		/// Событие вызывается когда Facebook возвращает отказ в авторизации
		/// </summary>
		public static event Action OnAuthEventCancel;

		/// <summary>
		/// Событие вызывается при получении данных о пользователе
		/// </summary>
		public static event Action<IProfile> OnFetchEvent;

		/// <summary>
		/// Stays null until the SDK finishes initializing successfully through OnInitComplete;
		/// Profile and every public action check it first.
		/// </summary>
		private static Facebook Instance { get; set; }
		private readonly FacebookProfile _profile;
		/// <summary>
		/// One-shot request to fetch profile fields; it is cleared before the first fetch it
		/// triggers, so later logins do not fetch again.
		/// </summary>
		private static bool _fetchUserDataAfterLogIn;

		/// <summary>
		/// Доступен ли Facebook?
		/// </summary>
		public static bool IsAvailable { get; private set; }

		public static string[] DefaultPermissions {
			get { return FacebookProfile.defaultPermissions; }
		}

		public static IProfile Profile {
			get { return Instance == null ? null : Instance._profile; }
		}

		public static bool IsLogged {
			get { return FB.IsLoggedIn; }
		}

		// Constructors
		private Facebook() {
			var applicationId = FB.AppId;
			Action<IProfile> onAuth = OnProfileAuth;
			Action<string> onAuthError = OnProfileAuthError;
			Action onAuthCancel = OnProfileAuthCancel;
			Action<IProfile> onFetch = OnProfileFetch;

			_profile = new FacebookProfile(applicationId, onAuth, onAuthError, onAuthCancel, onFetch);
		}

		public static void Init( bool fetchUserDataAfterLogin ) {
			_fetchUserDataAfterLogIn = fetchUserDataAfterLogin;
			IsAvailable = true;
			if( !IsAvailable ) {
				return;
			}

			// When the SDK was initialized earlier, FB.Init is skipped and OnInitComplete is not
			// reached, so the app is activated and OnInit is raised here with success.
			if( !FB.IsInitialized ) {
				FB.Init(OnInitComplete, OnHideUnity);
			} else {
				FB.ActivateApp();
				OnInit(true);
			}
		}

		public static void Login() {
			if( Instance != null ) {
				Instance._profile.LogIn();
			}
		}

		public static void Login( string[] permissions ) {
			if( Instance != null ) {
				Instance._profile.LogIn(permissions);
			}
		}

		public static void Logout() {
			if( Instance != null ) {
				Instance._profile.LogOut();
			}
		}

		public static void Fetch( params string[] fields ) {
			if( Instance != null ) {
				Instance._profile.FetchMeInformation(fields);
			}
		}

		public static void Share( string uri, string title, string description, string imageUrl ) {
			if( Instance != null ) {
				// Both strings are parsed by System.Uri, which throws for a null or malformed
				// value before any share happens.
				FB.ShareLink(new Uri(uri), title, description, new Uri(imageUrl), OnShareLink);
			}
		}

		private static void OnInitComplete() {
			if( FB.IsInitialized ) {
				FB.ActivateApp();
				Instance = new Facebook();
			}

			// OnInitEvent is raised with false as well when the SDK failed to initialize, and
			// Instance then stays as it was.
			OnInit(FB.IsInitialized);
		}

		private static void OnHideUnity( bool isUnityShown ) {
			if( OnApiEvent != null ) {
				OnApiEvent(isUnityShown);
			}
		}

		private static void OnInit( bool result ) {
			if( OnInitEvent != null ) {
				OnInitEvent(result);
			}

			// Fetches only when init succeeded and the SDK already holds a session; otherwise the
			// pending flag waits for OnProfileAuth.
			if( result && IsLogged && _fetchUserDataAfterLogIn ) {
				_fetchUserDataAfterLogIn = false;
				FetchMeInformation();
			}
		}

		private static void OnProfileAuth( IProfile profile ) {
			if( OnAuthEvent != null ) {
				OnAuthEvent(profile);
			}

			Statistics.Instance.Event("social.login");

			// Uses the same one-shot flag as OnInit, so whichever of the two first sees a
			// logged-in user does the fetch.
			if( _fetchUserDataAfterLogIn ) {
				_fetchUserDataAfterLogIn = false;
				FetchMeInformation();
			}
		}

		private static void FetchMeInformation() {
			var fields = new string[] {
				"first_name",
				"last_name",
				"gender",
				"locale",
				"timezone",
				"location",
				"email",
			};

			// The handler is attached before the request so it is in place when OnProfileFetch
			// raises OnFetchEvent; it removes itself on the first result.
			OnFetchEvent += OnFetchMeInformation;
			Fetch(fields);
		}

		private static void OnFetchMeInformation( IProfile profile ) {
			// Unsubscribes first, so the handler runs once per request even when the profile is
			// null.
			OnFetchEvent -= OnFetchMeInformation;
			if( profile == null ) {
				return;
			}

			var buffer = new StringBuilder();

			SendFacebookStatictics(profile);

			buffer.AppendLine("Facebook user info:");
			buffer.AppendLine("UserId: " + profile.UserId);
			buffer.AppendLine("FirstName: " + profile.FirstName);
			buffer.AppendLine("LastName: " + profile.LastName);
			buffer.AppendLine("Gender: " + profile.Gender);
			buffer.AppendLine("Locale: " + profile.Locale);
			buffer.AppendLine("TimeZone: " + profile.TimeZone);
			buffer.AppendLine("Email: " + profile.Email);
			buffer.Append("Location: " + profile.Location);

			UnityEngine.Debug.Log(buffer.ToString());

			// Tells the Lua side the profile is ready, after logging and statistics; this is not
			// reached for a null profile.
			LuaHelper.CallFunction("extern_FacebookProfileLoaded");
		}

		private static void SendFacebookStatictics( IProfile profile ) {
			var statistics = Statistics.Instance;

			statistics.AddEventPayload("apiversion", FB.GraphApiVersion, false);
			statistics.AddEventPayload("first_name", profile.FirstName, false);
			statistics.AddEventPayload("last_name", profile.LastName, false);

			var gender = profile.Gender;
			var locale = profile.Locale;
			statistics.AddEventPayload("gender", gender, false);
			statistics.AddEventPayload("locale", locale, false);
			statistics.AddEventPayload("timezone", profile.TimeZone);

			statistics.AddEventPayload("location", profile.Location, true);
			statistics.AddEventPayload("email", profile.Email, true);

			// The event name is built from profile values, e.g. gender "male" and locale "en_US"
			// give "social.male.en_US.graph_data".
			statistics.Event("social." + gender + '.' + locale + ".graph_data");

			statistics.AddEventPayload("apiversion", FB.GraphApiVersion, false);
			statistics.AddEventPayload("timezone", profile.TimeZone);
			statistics.AddEventPayload("first_name", profile.FirstName, false);
			statistics.AddEventPayload("last_name", profile.LastName, false);
			statistics.AddEventPayload("email", profile.Email, true);

			statistics.BiSdkEvent("graph_data", "-", gender, locale);
		}

		private static void OnProfileAuthError( string errorMessage ) {
			if( OnAuthEventError != null ) {
				OnAuthEventError(errorMessage);
			}
		}

		private static void OnProfileAuthCancel() {
			if( OnAuthEventCancel != null ) {
				OnAuthEventCancel();
			}
		}

		private static void OnProfileFetch( IProfile profile ) {
			if( OnFetchEvent != null ) {
				OnFetchEvent(profile);
			}
		}

		private static void OnShareLink( IShareResult result ) {
			if( OnShareEvent != null ) {
				// Success means the dialog was not cancelled; the post id is passed on from the
				// SDK result as is.
				OnShareEvent(!result.Cancelled, result.PostId);
			}
		}
	}
}
