/*
 * Base for windows that are opened and closed by an owner who supplies an id and a close callback.
 * Awake wires the optional buttons, caches the transform and the canvas group, and loads a locale
 * string group named after the class. The owner then calls InitBase, which runs the subclass
 * Initialize. A button press goes to its assignable delegate or, if none is set, to Close, which
 * hands the id back to the owner's close method. A static counter shared by all windows keeps
 * scene animation paused while any pausing window is alive, and OnDestroy releases it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ObleNia.Windows
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(CanvasGroup))]
	public abstract class WinBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField]
		protected Text titleText;

		[SerializeField]
		protected Button btnClose;

		[SerializeField]
		protected Button btnOk;

		[SerializeField]
		protected Button btnCancel;

		public System.Action onOkButton;
		public System.Action onCancelButton;
		public System.Action onCloseButton;
		public System.Action onCloseWindow;
		public System.Action<int> onPtrEnterExit;

		private CanvasGroup _canvasGroup;

		/// <summary>
		/// Shared by all windows, this counts the live windows that paused scene animation. With
		/// two such windows open it is 2, and destroying one leaves 1, so the scene stays paused.
		/// </summary>
		private static int _pauseSceneAnimCounter;
		/// <summary>
		/// Snapshot of IsPauseSceneAnimation taken in InitBase. OnDestroy decrements only for
		/// windows that incremented, which excludes windows that were never initialized.
		/// </summary>
		private bool _isPauseSceneAnimation;

		protected WinBase()
		{
		}

		public virtual bool IsBackClickClose { get { return false; } }
		public virtual bool IsPauseSceneAnimation { get { return true; } }
		protected int WinId { get; private set; }
		protected System.Action<int> WmCloseMethod { get; private set; }
		protected RectTransform TransformCached { get; private set; }
		protected LocaleManager.LocaleGroup Locale { get; private set; }

		protected void Awake()
		{
			if (null != btnOk)
				btnOk.onClick.AddListener(OnOkPressed);
			if (null != btnCancel)
				btnCancel.onClick.AddListener(OnCancelPressed);
			if (null != btnClose)
				btnClose.onClick.AddListener(OnClosePressed);

			TransformCached = (RectTransform)transform;
			_canvasGroup = GetComponent<CanvasGroup>();
			
			// The group name is the class name with every "Win" removed, so WinShop loads "Shop"
			// from LocalePath.
			var name = LocaleGroupName;
			LocaleManager.Instance.LoadStrings(LocalePath + name, null, true);
			Locale = LocaleManager.Instance.GetGroup(name, true);
		}

		protected virtual string LocalePath { get { return @"Assets/GameData/gui/_locale/"; } }
		protected virtual string LocaleGroupName { get { return GetType().Name.Replace("Win", string.Empty); } }

		/// <summary>
		/// Called by the owner after creation. Close and OnPointerEnter rely on the id and the
		/// close method stored here.
		/// </summary>
		public void InitBase(int winId, System.Action<int> closeMethod, params object[] args)
		{
			WinId = winId;
			WmCloseMethod = closeMethod;

			_isPauseSceneAnimation = IsPauseSceneAnimation;

			if (_isPauseSceneAnimation)
			{
				// Post-increment, so only the first pausing window pauses the scene.
				if (_pauseSceneAnimCounter++ == 0)
					SetSceneAnimationPause(true);
			}

			Initialize(args);
		}

		protected virtual void Initialize(params object[] args)
		{
		}
		
		/// <summary>
		/// Assigning a handler replaces the default Close, so the handler must close the window
		/// itself if that is wanted.
		/// </summary>
		protected virtual void OnOkPressed()
		{
			if (null != onOkButton)
				onOkButton();
			else
				Close();
		}

		protected virtual void OnCancelPressed()
		{
			if (null != onCancelButton)
				onCancelButton();
			else
				Close();
		}

		protected virtual void OnClosePressed()
		{
			if (null != onCloseButton)
				onCloseButton();
			else
				Close();
		}

		/// <summary>
		/// Close this window.
		/// </summary>
		public void Close()
		{
			WmCloseMethod(WinId);
		}

		/// <summary>
		/// Sets the text of the title controlled by window (assign: GameObject titleText).
		/// </summary>
		/// <param name="text"> Text string for title.</param>
		public void SetTitleText(string text)
		{
			// Unity's object test also treats a destroyed Text as missing.
			if (!titleText)
			{
				Debug.LogError("GameObject for TitleText not defined!");
				return;
			}

			titleText.text = text;
		}

		/// <summary>
		/// Maps to blocksRaycasts, so false makes the window ignore pointer input.
		/// </summary>
		public bool Interactive
		{
			get { return _canvasGroup.blocksRaycasts; }
			set { _canvasGroup.blocksRaycasts = value; }
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Reports this window's id on enter and -1 on exit.
			onPtrEnterExit(WinId);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			onPtrEnterExit(-1);
		}

		public virtual void OnClose()
		{			
		}

		public virtual void OnForceDestroy()
		{			
		}

		protected virtual void OnDestroy()
		{
			var name = LocaleGroupName;
			if (LocaleManager.Instance.IsGroupExists(name))
				LocaleManager.Instance.DeleteGroup(name);

			if (_isPauseSceneAnimation)
			{
				// Pre-decrement, so only the last pausing window resumes the scene.
				if (--_pauseSceneAnimCounter == 0)
					SetSceneAnimationPause(false);
			}
		}

		protected virtual void SetSceneAnimationPause(bool flag)
		{
			// Has an effect only when the current scene is a LocationScene.
			var location = ScenesManager.Instance.CurSceneObject as LocationScene;
			if (null != location)
				location.SetAnimationPause(flag);
		}
	}
}
