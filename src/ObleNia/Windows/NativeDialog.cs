/*
 * Shows native popups: a one-button message, a yes/no dialog and a rate-the-app prompt. The plugin
 * types for Android and Amazon or for iOS are chosen from AppGlobal.Platform. Each plugin's result
 * is converted to a NativeDialogResult or an int code and passed to the caller's callback from the
 * popup's completion event. Unsupported platforms log a message and report a default result at
 * once.
 */
using UnityEngine;

namespace ObleNia.Windows
{
	public static class NativeDialog
	{
		public enum NativeDialogResult
		{
			Yes,
			No,
			Rated,
			Remind,
			Declined,
			Closed
		}		
		
		/// <summary>
		/// Shows message popup window.
		/// </summary>
		/// <param name="title"> Window title.</param>
		/// <param name="message"> Message content.</param>
		/// <param name="btnText"> Button label.</param>
		/// <param name="onComplete"> On ok button pressed.</param>
		public static void Message(string title, string message, string btnText, System.Action onComplete = null)
		{
			// The Android message type is created on every platform, and the button result is not
			// passed on to onComplete.
			var msg = AndroidMessage.Create(title, message, btnText);
			msg.ActionComplete += result =>
			{
				if (null != onComplete)
					onComplete();
			};
		}

		/// <summary> 
		/// Create the yes no dialog box.
		/// </summary>
		/// <param name="title"> Window title.</param>
		/// <param name="message"> Message content.</param>
		/// <param name="yes"> Yes button text.</param>
		/// <param name="no"> No button text.</param>
		/// <param name="onActionComplete">
		/// Contains <see cref="NativeDialog.NativeDialogResult"/> value.
		/// </param>
		public static void Create(string title, string message, string yes, string no, System.Action<object> onActionComplete = null)
		{
			switch (AppGlobal.Platform)
			{
				case AppGlobal.Platforms.Android:
				case AppGlobal.Platforms.Amazon:
				{
					var popup = AndroidDialog.Create(title, message, yes, no);
					System.Action<AndroidDialogResult> onAction = x =>
					{
						if (null != onActionComplete)
							onActionComplete((NativeDialogResult)System.Enum.Parse(typeof(NativeDialogResult), x.ToString(), true));
					};
					popup.ActionComplete += onAction;
				}
				break;

				case AppGlobal.Platforms.IOS:
				{
					var popup = IOSDialog.Create(title, message, yes, no);
					System.Action<IOSDialogResult> onAction = x =>
					{
						if (null != onActionComplete)
							onActionComplete((NativeDialogResult)System.Enum.Parse(typeof(NativeDialogResult), x.ToString(), true));
					};
					popup.OnComplete += onAction;
				}
				break;

				default:
				{
					// Placeholder {4} is the platform, which is the fifth argument.
					Debug.LogWarningFormat(
						"NativeDialog doesn't implemented for platform {4}\r\ntitle: {0}\r\nmessage: {1}\r\nyes: {2}\r\nno: {3}", 
						title, message, yes, no, AppGlobal.Platform);
					// Unsupported platforms report Closed at once, so the caller's flow continues.
					if (null != onActionComplete)
						onActionComplete(NativeDialogResult.Closed);
				}
				break;
			}
		}

		public static void ShowRateUs(System.Action<int> onComplete)
		{
			// Strings come from the common locale group. The store ID read from the Lua settings
			// is itself used as a locale key, and the text it yields fills rate_text.
			var locale = LocaleManager.Instance.GetGroup("common");
			
			switch (AppGlobal.Platform)
			{
				case AppGlobal.Platforms.Android:
				case AppGlobal.Platforms.Amazon:
				{
					var linkToStore = LuaAppScriptReflection.LuaHelper.LuaObject.GetString("game_settings.AppStoreID");
					var linkToRate = LuaAppScriptReflection.LuaHelper.LuaObject.GetString("game_settings.AppStoreURI");
					// The Android popup receives the rate link directly, while the iOS branch
					// opens the link itself in RatePopUpClose.
					var popup = AndroidRateUsPopUp.Create(
						locale.GetString("rate_caption"), TextUtils.FArgs(locale.GetString("rate_text"), locale.GetString(linkToStore)),
						linkToRate,
						locale.GetString("rate_btn_rate"), locale.GetString("rate_btn_later"),
						string.Empty);
					popup.ActionComplete += result => { RatePopUpClose(result, onComplete); };
				}
				break;

				case AppGlobal.Platforms.IOS:
				{
					var linkToStore = LuaAppScriptReflection.LuaHelper.LuaObject.GetString("game_settings.AppStoreID");
					var popup = IOSDialog.Create(
						locale.GetString("rate_caption"),
						TextUtils.FArgs (locale.GetString ("rate_text"), locale.GetString(linkToStore)),
						locale.GetString("rate_btn_rate"), locale.GetString("rate_btn_later"));
					popup.OnComplete += result => { RatePopUpClose(result, onComplete); };
				}
				break;

				default:
				{
					Debug.LogError("'Rate us' dialog doesn't implemented for platform " + Application.platform);
					// Unsupported platforms report 0 at once.
					if (null != onComplete)
						onComplete(0);
				}
				break;
			}
		}

		/// <summary>
		/// Result codes passed to onComplete are 1 for rated, 2 for declined and 0 for any other
		/// outcome.
		/// </summary>
		private static void RatePopUpClose(AndroidDialogResult result, System.Action<int> onComplete)
		{
			switch (result)
			{
				case AndroidDialogResult.RATED:
					if (null != onComplete)
						onComplete(1);
					break;

				case AndroidDialogResult.DECLINED:
					if (null != onComplete)
						onComplete(2);
					break;

				default:
					if (null != onComplete)
						onComplete(0);
					break;
			}
		}

		/// <summary>
		/// Here YES stands for rating, so the store URI is opened before 1 is reported.
		/// </summary>
		private static void RatePopUpClose(IOSDialogResult result, System.Action<int> onComplete)
		{
			switch (result)
			{
				case IOSDialogResult.YES:
				{
					var linkToRate = LuaAppScriptReflection.LuaHelper.LuaObject.GetString("game_settings.AppStoreURI");
					Application.OpenURL(linkToRate);
					if (null != onComplete)
						onComplete(1);
				}
				break;

				case IOSDialogResult.DECLINED:
					if (null != onComplete)
						onComplete(2);
					break;

				default:
					if (null != onComplete)
						onComplete(0);
					break;
			}
		}
	}
}
