/*
 * Routes links from in-app message buttons, push notifications and app launch into one handler.
 * The handler builds a Deeplink and dispatches on its type: sales go to SaleQueue, gifts go to
 * GiftQueue, rpcm and custom types call Lua functions, and URIs open through the application.
 * Initialize must run once to attach the listeners, and it also handles a link already present at
 * launch.
 */
using System;
using System.Globalization;
using ObleNia.Marketing;
using ObleNia.PaymentSystem;
using Telvatra.Core;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Marketing
{
	public static class GameDeeplinkHandler
	{
		public static void Initialize()
        {
			InAppMessagesHandler.OnButtonAction.AddListener(HandleDeeplink);
			SwrvePushNotificationListener.OnPushNotification.AddListener(HandleDeeplink);
			// The launch link comes from DeeplinkProvider when it is active, otherwise from the
			// TelvatraManager instance.
			if (DeeplinkProvider.Active)
			{
				DeeplinkProvider.OnDeepLinkEvent.AddListener(OnLaunchDeepLink);
				string uri = DeeplinkProvider.LaunchDeeplink;
				if (!string.IsNullOrEmpty(uri)) OnLaunchDeepLink(uri);
			}
			else
			{
				TelvatraManager telvatraManager = TelvatraManager.Instance;
				telvatraManager.OnDeepLink += OnLaunchDeepLink;
				string uri = telvatraManager.DeepLinkUrl;
				if (!string.IsNullOrEmpty(uri)) OnLaunchDeepLink(uri);
			}
		}

		private static void OnLaunchDeepLink(string str)
		{
			HandleDeeplink(str.StartsWith("haa://", StringComparison.OrdinalIgnoreCase) ? str.Substring("haa://".Length) : str);
		}

		private static void HandleDeeplink(string str)
		{
			Deeplink deeplink = new Deeplink(str);
			if (!deeplink.IsValid)
				return;

			switch (deeplink.Type)
			{
				case Deeplink.DeeplinkType.Sale:
					try
					{
						// A missing "pid" entry or a failure while queueing is caught below and
						// logged.
						string productId = "com.landetia.haa." + deeplink.Data["pid"];
						SaleQueue.Set(productId);
					}
					catch (Exception e)
					{
						Debug.LogErrorFormat("Something wrong with sale deeplink parameters: {0}\n{1}", deeplink.Value, e.Message);
					}
					break;
				case Deeplink.DeeplinkType.Gift:
				{
					Gift gift = Gift.Create(deeplink);
					if (gift != null)
						GiftQueue.Add(gift);
					break;
				}
				case Deeplink.DeeplinkType.Rpcm:
					try
					{
						// reduceto is parsed with the current culture, and hrs with the invariant
						// culture so that "1.5" reads as 1.5 on every device.
						int reduceTo = int.Parse(deeplink.Data["reduceto"]);
						float hrs = float.Parse(deeplink.Data["hrs"], CultureInfo.InvariantCulture);
						ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_OnRpcmDeeplink", new object[] {reduceTo, hrs});
					}
					catch (Exception e)
					{
						Debug.LogErrorFormat("Something wrong with rpcm deeplink parameters: {0}\n{1}", deeplink.Value, e.Message);
					}
					break;
				case Deeplink.DeeplinkType.Uri:
					Application.OpenURL(deeplink.Value);
					break;
				case Deeplink.DeeplinkType.Custom:
					// A false return from Lua means no script handled the value, which is logged
					// as a warning.
					if (!ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_OnInAppMessageButtonClick", new object[] {deeplink.Value}))
						Debug.LogWarningFormat("Deeplink '{0}' is not handled!", deeplink.Value);
					break;
				default:
					Debug.LogErrorFormat("Unknown deeplink type: '{0}', '{1}'!", deeplink.Type, deeplink.Value);
					break;
			}
		}
	}
}
