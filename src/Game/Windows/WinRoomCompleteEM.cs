/*
 * A level-complete variant that replaces the star stage with a level progress bar, an optional
 * new-level badge and a row of collection item icons. Initialize splits the total progress values
 * into a whole level and a fraction, builds one icon per collection item and starts its resource
 * loads, then runs the inherited stage chain. boostScore is never set here, so it stays 0 and the
 * total-score stage skips the boost steps. OnDestroy stops the task processor and unloads every
 * icon's tasks and the spinner resource loaded in Initialize.
 */
using System.Collections.Generic;
using Game.Helpers;
using ObleNia.Audio;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;
using ObleNia.Windows;
using Game.Locations.Map;
using Game.Collections;
using System;
using ObleNia.Chapters;

namespace Game.Windows
{
    // 4.5.^ Complete level window (emerald)
    public class WinRoomCompleteEM : WinRoomComplete
    {
        [SerializeField]
        protected Slider progressSlider;

        [SerializeField]
        protected Text progressText;

        [SerializeField]
        protected GameObject levelPanel;

        [SerializeField]
        protected Text levelText;

        [SerializeField]
        protected GartevikImage levelIcon;

        [SerializeField]
        protected GameObject itemsPanel;

        [SerializeField]
        protected Transform itemsContent;

        [SerializeField]
        protected CollectionItemIcon itemPrefab;

        [SerializeField]
        protected ResourceTaskProcessor taskProcessor;

        protected List<CollectionItemIcon> icons;

        private int _newLevel;

        /// <summary>
        /// Seconds per full bar: going from 0.35 to 0.8 takes 0.45 * 3 = 1.35 seconds.
        /// </summary>
        protected const float ProgressBarSpeed = 3;

        protected override string LocaleGroupName
        {
            get { return "RoomComplete"; } 
        }

        protected override void Initialize(params object[] args)
        {
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("spinner_white", this);
            
            var room = (SceneItemLocCardAbstract)args[0];
            score = (int)Convert.ToDouble(args[1]);
            bonusScore = (int)Convert.ToDouble(args[2]);

            float startTotalProgress = (float)Convert.ToDouble(args[3]);
            float endTotalProgress = room.Progress;

            // Keeps only the fraction of the current level, so 2.35 becomes 0.35.
            startProgress = startTotalProgress - (int)startTotalProgress;
            // Example: start 2.35 and end 2.8 give delta 0, so the bar runs from 0.35 to 0.8 with
            // no badge. Start 2.35 and end 3.1 give delta -1; any nonzero delta sets _newLevel to
            // (int)3.1 + 1 = 4 and fills the bar to 1.
            int delta = (int)startTotalProgress - (int)endTotalProgress;
            if (delta == 0)
            {
                _newLevel = 0;
                endProgress = endTotalProgress - (int)endTotalProgress;
            }
            else
            {
                _newLevel = (int)endTotalProgress + 1;
                endProgress = 1;
            }

            // args[4] must be a List<ICollectionItem>.
            var collectionItemsList = (List<ICollectionItem>)args[4];
            icons = new List<CollectionItemIcon>(collectionItemsList.Count);
            for (int i = 0; i < collectionItemsList.Count; i++)
            {
                var ci = Instantiate(itemPrefab, itemsContent, false);
                ci.Initialize(collectionItemsList[i], true, false);
                icons.Add(ci);

                // Icon loads start at once and run while the animation plays.
                taskProcessor.Load(ci.ResourceTasks);
            }

            InitAnimation();
        }

        protected override void OnDestroy()
        {
            taskProcessor.StopProcessing();

            foreach (var ci in icons)
            {
                foreach (var resourceTask in ci.ResourceTasks)
                {
                    resourceTask.UnLoad();
                }
            }

            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("spinner_white", this);

            base.OnDestroy();
        }

        #region Animation routine

        /// <summary>
        /// Replaces the base version, so x2Go is not hidden here.
        /// </summary>
        protected override void CustomPrepareAnimation()
        {
            progressPanel.SetActive(false);
            levelPanel.SetActive(false);
            itemsPanel.SetActive(false);
        }

        protected override void SetupAnimationQueue()
        {
            animQueue = new Queue<System.Action>();
            animQueue.Enqueue(StartAnimCaption);
            animQueue.Enqueue(StartAnimScore);
            animQueue.Enqueue(StartAnimTimeScore);
            animQueue.Enqueue(StartAnimShowline);
            animQueue.Enqueue(StartAnimTotalscore);
            animQueue.Enqueue(StartAnimLevelProgress);
            animQueue.Enqueue(StartAnimNewLevel);
        }

        protected void StartAnimLevelProgress()
        {
            System.Action<float> setProgress = value =>
            {
                progressSlider.value = value;
                // The value is a 0-to-1 fraction; the percent text drops the decimals.
                progressText.text = (int)(value * 100) + "%";
            };

            progressPanel.SetActive(true);
            setProgress(startProgress);

            LeanTween.value(progressPanel, value => setProgress(value), startProgress, endProgress, (endProgress - startProgress)*ProgressBarSpeed)
                .setEase(LeanTweenType.easeOutCirc)
                .setOnComplete(StartNextAnimation);
        }

        protected void StartAnimNewLevel()
        {
            // mark new level
            if (_newLevel > 0)
            {
                progressPanel.SetActive(false);
                levelPanel.SetActive(true);
                // The level text and icon are both looked up by the new level number.
                levelText.text = LocaleManager.Instance.GetString("common", "LEVEL_" + _newLevel);
                levelIcon.Sprite = "plem_level_" + _newLevel;
            }
            
            // show items
            itemsPanel.SetActive(true);

            // activate OK button
            btnOk.gameObject.SetActive(true);
        }
        #endregion
    }
}
