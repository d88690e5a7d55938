/*
 * Pre-start window for an event location card (args[0] is a SceneItemEmLocCard). It shows the
 * play-mode icons, the time, the current level and progress within that level, the energy cost, a
 * preview, and a horizontal row of drop item icons. Those icons are loaded and unloaded on demand
 * by a ResourceTaskRectLayout backed by the task processor. A white spinner resource is held by
 * the window while it is open. OnDestroy halts the layout and the processor, then unloads every
 * icon task and releases the spinner.
 */
using System;
using System.Collections.Generic;
using Game.Collections;
using Game.Locations.Map;
using Game.Helpers;
using Game.Helpers.RectLayout;
using ObleNia.ResourceSystem;
using UnityEngine;
using ObleNia;
using Game.Windows.Common;
using ObleNia.UI;
using ObleNia.Windows;
using Text = UnityEngine.UI.Text;

namespace Game.Windows
{
	public class WinStartRoomEM : WinBase
	{
		[SerializeField]
		protected LocationPreview preview;

        [SerializeField]
        protected GameObject playModeNamesGo;
        [SerializeField]
        protected GameObject playModeNamesDisGo;
        [SerializeField]
        protected GameObject playModeAnagramsGo;
        [SerializeField]
        protected GameObject playModeAnagramsDisGo;
        [SerializeField]
        protected GameObject playModeShapesGo;
        [SerializeField]
        protected GameObject playModeShapesDisGo;
        [SerializeField]
        protected GameObject playModeFlashlightGo;
        [SerializeField]
        protected GameObject playModeFlashlightDisGo;
        [SerializeField]
        protected GameObject playModeTimeGo;
        [SerializeField]
        protected GameObject playModeTimeDisGo;
        [SerializeField]
        protected GameObject mirrorIcon;

        [SerializeField]
        protected Text timeTextObj;
        [SerializeField]
        protected Text energyTextObj;

        [SerializeField]
        protected Text levelTextObj;
        [SerializeField]
	    protected GartevikImage levelIcon;
        [SerializeField]
        protected UnityEngine.UI.Slider progressSlider;
        [SerializeField]
        protected Text progressText;

        [SerializeField]
        protected RectTransform itemsRoot;
        [SerializeField]
        protected CollectionItemIcon itemPrefab;
        [SerializeField]
        protected ResourceTaskProcessor taskProcessor;
        [SerializeField]
        protected ResourceTaskRectLayout rectLayout;

        protected SceneItemEmLocCard card;
        protected List<CollectionItemIcon> icons;

        protected override void Initialize(params object[] args)
        {
            card = (SceneItemEmLocCard) args[0];
            titleText.text = card.GetLocalizedName();
            SetPlayMode();
            SetTime();
            
            // The level index is capped at the last star. Example: Progress 1.4 with StarsCount 3
            // gives starIdx 1, "LEVEL_2" and p 0.4; Progress 5.0 gives starIdx 2 and p min(3.0, 1)
            // = 1.
            int starIdx = Math.Min((int)card.Progress, card.StarsCount-1);
            levelTextObj.text = LocaleManager.Instance.GetString("common", "LEVEL_" + (starIdx+1));
            levelIcon.Sprite  = "plem_level_" + (starIdx + 1);
            float p = Math.Min(card.Progress - starIdx, 1f);
            progressSlider.value = p;
            // The int cast truncates, so p 0.999 shows "99%".
            progressText.text = (int) (p*100) + "%";
            energyTextObj.text = card.PlayEnergyCost.NumberToString();
            
            var dropItems = card.GetDropItems();
            // The layout is sized for the drop item count before any icon is added.
            rectLayout.Initialize(RectLayoutScroll.Horizontal, RectLayoutStrategy.LoadUnload, taskProcessor, dropItems.Count, 80f, 80f);
            icons = new List<CollectionItemIcon>(dropItems.Count);
            for (int i = 0; i < dropItems.Count; i++)
            {
                var icon = Instantiate(itemPrefab, itemsRoot, false);
                // Drop icons use the "_icon" sprite group and open the info window without a buy
                // button.
                icon.Initialize(dropItems[i], true, false);
                rectLayout.Add(icon);
                icons.Add(icon);
            }
            
            preview.Load(card.Name, false);
            
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("spinner_white", this);
            // Enabled only after all icons are added and the spinner resource is requested.
            rectLayout.Enabled = true;
        }
        
        protected void SetPlayMode()
        {
            // Each play mode has a normal object and a "Dis" object. The mode that matches
            // activates one of the two, chosen by cloacked, and a mode matching none of these five
            // leaves all ten inactive.
            HoPlayMode hoPlayMode;
            bool cloacked, mirror;
            card.GetPlayModeUnfolded(out hoPlayMode, out mirror, out cloacked);
            
            playModeNamesGo.SetActive(hoPlayMode == HoPlayMode.Names && cloacked == false);
            playModeNamesDisGo.SetActive(hoPlayMode == HoPlayMode.Names && cloacked);
            playModeAnagramsGo.SetActive(hoPlayMode == HoPlayMode.Anagrams && cloacked == false);
            playModeAnagramsDisGo.SetActive(hoPlayMode == HoPlayMode.Anagrams && cloacked);
            playModeShapesGo.SetActive(hoPlayMode == HoPlayMode.Shapes && cloacked == false);
            playModeShapesDisGo.SetActive(hoPlayMode == HoPlayMode.Shapes && cloacked);
            playModeFlashlightGo.SetActive(hoPlayMode == HoPlayMode.Flashlight && cloacked == false);
            playModeFlashlightDisGo.SetActive(hoPlayMode == HoPlayMode.Flashlight && cloacked);
            playModeTimeGo.SetActive(hoPlayMode == HoPlayMode.LimitedTime && cloacked == false);
            playModeTimeDisGo.SetActive(hoPlayMode == HoPlayMode.LimitedTime && cloacked);
            mirrorIcon.SetActive(mirror);
        }

        protected void SetTime()
        {
            timeTextObj.text = card.Time.TimeToString(false);
        }

        protected override void OnDestroy()
        {
            // The layout and the processor are halted before the icon tasks are unloaded, and
            // base.OnDestroy runs last.
            rectLayout.Enabled = false;
            taskProcessor.StopProcessing();
            foreach (var icon in icons)
            foreach (var task in icon.ResourceTasks)
                task.UnLoad();
            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("spinner_white", this);
            base.OnDestroy();
        }
    }
}
