/*
 * Controls the close-up view: it toggles the close_up scene, positions its render camera, and
 * sizes the frame and the input blocker. Both close buttons go through one handler that resets
 * input before invoking the assigned callback.
 */
using System;
using ObleNia.InputSystem;
using ObleNia.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scene
{
	public class CloseupHandler : MonoBehaviour, ICloseupHandler
	{
		[SerializeField]
		protected BoxCollider2D blockerCollider;
		[SerializeField]
		protected RectTransform frame;
		[SerializeField]
		protected Button backCloseButton;
		[SerializeField]
		protected Button closeButton;

		private const string SceneName = "close_up";

		public Action OnClickClose { get; set; }

		public static ICloseupHandler Instance { get; private set; }

		protected void Awake()
		{
			Instance = this;

			backCloseButton.onClick.AddListener(OnClickCloseHandler);
			closeButton.onClick.AddListener(OnClickCloseHandler);
		}

		protected void OnClickCloseHandler()
		{
			InputManager.Instance.ResetInput();
			if (OnClickClose != null)
			{
				OnClickClose();
			}
		}

		public void SetActive(bool value)
		{
			ScenesManager.Instance.SceneSetActive(SceneName, value);
		}

		public void SetRect(Camera renderCamera, int x, int y, int width, int height)
		{
			// The camera is placed 30 units below y and keeps its own z.
			renderCamera.transform.position = new Vector3(x, y - 30, renderCamera.transform.position.z);

			var size = new Vector2(width, height);

			frame.sizeDelta = size;

			blockerCollider.size = size;
			// A BoxCollider2D offset is the centre of the box, so half the size makes the box span
			// from the local origin to (width, height). For example, 200x100 gives an offset of
			// (100, 50).
			blockerCollider.offset = size / 2;
		}
	}
}
