/*
 * Static bridge from the in-app messaging SDK to the app. Initialize creates the public events,
 * installs a SwrveIAMListener as the SDK's global message and button listener, and routes its
 * callbacks here. Showing a message saves and disables user controls and pushes the scene manager
 * into lost focus; dismissing pops both, then raises the matching event.
 */
using JetBrains.Annotations;
using ObleNia.Types;
using UnityEngine;
using UnityEngine.Events;

namespace ObleNia.Marketing
{
	[UsedImplicitly]
	public static class InAppMessagesHandler
	{
		#region Static fields and properties

		private static ScenesManager _scenesManagerInstance;

		private static IInAppEvents _listener;

		public static bool Initialized => _listener != null;

		public static UnityEvent OnShowAction { get; private set; }
		public static UnityEvent OnDismissAction { get; private set; }
		public static UnityEventString OnButtonAction { get; private set; }

		#endregion

		#region Public functions

		public static bool Initialize()
		{
			// The events are recreated on every call, so listeners added to earlier instances are
			// dropped.
			OnShowAction = new UnityEvent();
			OnDismissAction = new UnityEvent();
			OnButtonAction = new UnityEventString();

			_listener = null;

			var listener = new SwrveIAMListener();
			_listener = listener;
			SwrveComponent.Instance.SDK.GlobalMessageListener = listener;
			SwrveComponent.Instance.SDK.GlobalCustomButtonListener = listener;

			if (_listener == null)
				return false;

			// ScenesManager is captured once here; if it is null, focus push and pop are skipped
			// while controls are still saved, disabled and restored.
			_scenesManagerInstance = ScenesManager.Instance;

			if (_scenesManagerInstance == null)
				Debug.LogError("'ScenesManager' must be initialized before 'InAppMessagesHandler' initialization!");

			_listener.OnShowAction = OnMessageShow;
			_listener.OnDismissAction = OnMessageDismiss;
			_listener.OnButtonAction = OnButtonClick;

			return true;
		}

		#endregion

		#region Private functions

		private static void OnMessageShow()
		{
			AppGlobal.UserControlsPushState();
			AppGlobal.UserControlsEnabled = false;

			if (_scenesManagerInstance != null)
				_scenesManagerInstance.PushToLostFocus();

			OnShowAction.Invoke();
		}

		private static void OnMessageDismiss()
		{
			if (_scenesManagerInstance != null)
				_scenesManagerInstance.PopFromLostFocus();

			// Restores the control state saved by the push in OnMessageShow.
			AppGlobal.UserControlsPopState();

			OnDismissAction.Invoke();
		}

		private static void OnButtonClick(string deepLink)
		{
			OnButtonAction.Invoke(deepLink);
		}

		#endregion
	}
}
