/*
 * Singleton loading-screen component that shows one of three views: a progress bar with percent
 * text, an endless spinner, or a fast overlay. LoadResources must run before a Progress view is
 * shown, because the caption and percent text come from the locale group it loads. While
 * ScenesManager reports loading, Update polls the progress function each frame. Hide undoes
 * whichever view is current and resets the type to None.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game.UI;
using ObleNia.ResourceSystem.Loading;

namespace ObleNia.UI
{
    public class LoadingScreen : MonoBehaviour
    {
		public enum ViewType
		{
			None = 0,
			Progress, //<progress bar and percent text>
			Endless,
			Fast
		}

		[SerializeField]
		protected GameObject lsObject; //<panel that has LS UI elements>
		[SerializeField]
		protected Slider lsBar;
		[SerializeField]
		protected Text lsCaption;
		[SerializeField]
		protected Text lsPercentage;
		[SerializeField]
		protected ImageSpinner lsSpinner; //<spinner that only used with ViewType.Endless>

		[SerializeField]
		protected GameObject lsFastObject; //<panel that has LSFast UI elements only>
		[SerializeField]
		protected Image lsFastBackImage; //<background*0.7 for fade in and out>
		[SerializeField]
		protected ImageSpinner lsFastSpinner; //<spinner that only used with ViewType.Fast>
			
        /// <summary>
        /// Stays null until LoadResources finds an ILoadingQueueBuilder.
        /// </summary>
        LocaleManager.LocaleGroup _localeGroup = null; //< группа c локализациями>
		Func<float> _getProgressFunc = null;

		const string LocaleGroupName = "LoadingScreen";
		
		/// <summary>
		/// Unity creates MonoBehaviours itself, so the constructor is never called by game code.
		/// </summary>
		private LoadingScreen(): base() { }
		public static LoadingScreen Instance { get; private set; }	
		public ViewType LoadingScreenViewType { get; private set; }
		
		private ILoadingQueueBuilder _loadingQueueBuilder;
		private int _lsFastBackId = 0;
		private int _lsFastSpinnerId = 0;

		/// <summary>
		/// The first instance to wake becomes Instance; later instances do not replace it.
		/// </summary>
		void Awake()
        {
			if (!Instance)
		        Instance = this;
        }

        /// <summary>
        /// Resources come from an ILoadingQueueBuilder component on the same GameObject. Without
        /// one the method returns early and leaves the locale group null.
        /// </summary>
        public void LoadResources()
        {
			_loadingQueueBuilder = GetComponent<ILoadingQueueBuilder>();
			if(_loadingQueueBuilder == null)
			{
				Debug.LogError("LoadingScreen: Can't found resources for loading.");
				return;
			}

			var resources = _loadingQueueBuilder.GetResourcesForLoading();
			foreach(var res in resources)
			{
				res.Load();
			}

			const string localeFile = "Assets/GameData/gui/_locale/LoadingScreen";
			LocaleManager.Instance.LoadStrings(localeFile, LocaleGroupName, false);

			// Сразу получаем группу локализаций.
			_localeGroup = LocaleManager.Instance.GetGroup(LocaleGroupName, true);
        }

        /// <summary>
        /// Does nothing unless LoadResources found a builder; it asks the builder for the resource
        /// list again before unloading.
        /// </summary>
        public void UnLoadResources()
        {
			if(_loadingQueueBuilder != null)
			{
				var resources = _loadingQueueBuilder.GetResourcesForLoading();
				foreach(var res in resources)
				{
					res.UnloadResource();
				}

				LocaleManager.Instance.DeleteGroup(LocaleGroupName);
			}
		}

		void Update()
		{
			if (!ScenesManager.Instance.IsLoading)
				return;

			// Only the Progress view sets a progress function, and Hide clears it, so other views
			// do nothing here.
			if(_getProgressFunc != null)
			{
				lsBar.value = _getProgressFunc();
				UpdatePercentageText();
			}
		}

		public void Show(ViewType viewType, Func<float> getProgressFunc = null)
		{
			LoadingScreenViewType = viewType;

			switch(LoadingScreenViewType)
			{
				case ViewType.Progress:
					lsObject.SetActive(true);

					lsCaption.gameObject.SetActive(true);
					lsCaption.text = _localeGroup.GetString("loading");
						
					lsBar.gameObject.SetActive(true);
					lsBar.value = 0f;

					SetVisibleSpinner(false);

					lsPercentage.gameObject.gameObject.SetActive(true);
					UpdatePercentageText();

					_getProgressFunc = getProgressFunc;
					// Without a function the bar stays at 0.
					if(_getProgressFunc == null)
						Debug.LogWarning("LoadingScreen: Please specify getProgress function.");
					break;

				case ViewType.Endless:
					lsObject.SetActive(true);

					lsCaption.gameObject.SetActive(false);
					lsBar.gameObject.SetActive(false);

					SetVisibleSpinner(true);

					lsPercentage.gameObject.gameObject.SetActive(false);
					break;

				case ViewType.Fast:
					//<alphadown background and spinner>
					LeanTween.cancel(_lsFastBackId);
					var color = lsFastBackImage.color;
					color.a = 0f;
					lsFastBackImage.color = color;
					color = lsFastSpinner.outputImage.color;
					color.a = 0f;
					lsFastSpinner.outputImage.color = color;

					//<show loading stuff>
					lsFastObject.SetActive(true);
					lsFastSpinner.gameObject.SetActive(true);
					lsFastSpinner.Show();
					//<fadeIn images>
					_lsFastBackId = LeanTween.alpha(lsFastBackImage.transform as RectTransform, 0.7f, 1.5f).setDelay(0.1f).id;
					_lsFastSpinnerId = LeanTween.alpha(lsFastSpinner.transform as RectTransform, 1.0f, 0.3f).id;
					break;

				default:
					Debug.LogErrorFormat("LoadingScreen: Not supported view type {0}", viewType);
					break;
			}
		}

		public void Hide()
		{
			switch(LoadingScreenViewType)
			{
				case ViewType.Progress:
					lsObject.SetActive(false);

					_getProgressFunc = null;
					break;
				
				case ViewType.Endless:
					lsObject.SetActive(false);
					SetVisibleSpinner(false);
					break;

				// The fast panel stays active until the 0.2-second background fade-out completes.
				case ViewType.Fast:
					LeanTween.cancel(_lsFastSpinnerId);
					lsFastSpinner.Hide();
					lsFastSpinner.gameObject.SetActive(false);
					LeanTween.cancel(_lsFastBackId);
					_lsFastBackId = LeanTween.alpha(lsFastBackImage.transform as RectTransform, 0f, 0.2f)
						.setOnComplete(() =>
						{
							lsFastObject.SetActive(false);
						}).id;
					break;
			}
			
			// With None as the current type, Hide changes nothing but this value.
			LoadingScreenViewType = ViewType.None;
		}

		public void SetCaption(string text)
		{
			lsCaption.gameObject.SetActive(true);
			lsCaption.text = text;
		}

		void SetVisibleSpinner(bool flag)
		{
			lsSpinner.gameObject.SetActive(flag);
			
			if(flag)
				lsSpinner.Show();
			else
				lsSpinner.Hide();
		}

		void UpdatePercentageText()
		{
			// A bar value of 0.456 gives (int)45.6 = 45, which is formatted into the
			// "complete_percent" string.
			lsPercentage.text = string.Format(_localeGroup.GetString("complete_percent"), (int)(lsBar.value * 100.0f));
		}
    }
}
