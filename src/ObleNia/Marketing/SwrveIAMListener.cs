/*
 * Adapts the messaging SDK's message and custom button callbacks to plain actions, tracking
 * whether a message is shown so repeated show callbacks before a dismiss call OnShowAction only
 * once.
 */
using System;
using SwrveUnity.Messaging;

namespace ObleNia.Marketing
{
	/// <summary>
	///  Implementation for receiving event callbacks. This implementation forwards the callbacks to the assigned actions.
	/// </summary>
	public class SwrveIAMListener : ISwrveMessageListener, ISwrveCustomButtonListener, IInAppEvents
	{
		#region Properties

		public bool IsShown { get; private set; }
		
		public Action OnShowAction { get; set; }
		public Action OnDismissAction { get; set; }
		public Action<string> OnButtonAction { get; set; }

		#endregion

		#region ISwrveMessageListener implementation

		public void OnShow(SwrveMessageFormat format)
		{
			if (IsShown)
				return;

			IsShown = true;

			if (OnShowAction != null)
				OnShowAction();
		}

		public void OnDismiss(SwrveMessageFormat format)
		{
			// Dismiss always forwards, even without a prior show, then clears the flag so the next
			// show is reported.
			if (OnDismissAction != null)
				OnDismissAction();

			IsShown = false;
		}

		public void OnShowing(SwrveMessageFormat format)
		{
		}

		public void OnAction(string deepLink)
		{
			if (OnButtonAction != null)
				OnButtonAction(deepLink);
		}

		#endregion
	}
}
