/*
 * Pre-start window for a location card, filled in from Initialize's arguments: [0] the
 * SceneItemLocCard, [1] and [3] the values formatted into the time and score boost texts, and [2]
 * and [4] the two boost costs. It shows the time, the score or the score still needed for the next
 * star, the energy cost, star progress, a collectible marker and a preview of the location. Each
 * boost toggle asks onBoostSelect for approval when it is switched on. If approval is refused, the
 * toggle is turned back off; otherwise the matching bonus flag is written to the card.
 */
using System;
using Game.Locations.Map;
using Game.Helpers;
using ObleNia.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using ObleNia.Windows;
using ObleNia;
using Game.Windows.Common;

namespace Game.Windows
{
	public class WinStartRoom : WinBase, IInputEventsBlocker
	{
        [SerializeField]
        protected Button btnReward;
        [SerializeField]
        protected UiInputEventsBlocker uiInputEventsBlocker;
        [SerializeField]
		protected LocationPreview preview;
        [SerializeField]
        protected Text timeTextObj;
        [SerializeField]
        protected Text scoreCaptionObj;
        [SerializeField]
        protected Text scoreTextObj;
        [SerializeField]
        protected Text energyTextObj;
        [SerializeField]
        protected GartevikToggle boostTime;
        [SerializeField]
        protected Text boostTimeInfoTextObj;
        [SerializeField]
        protected Text boostTimeCostTextObj;
        [SerializeField]
        protected GartevikToggle boostScore;
        [SerializeField]
        protected Text boostScoreInfoTextObj;
        [SerializeField]
        protected Text boostScoreCostTextObj;
        [SerializeField]
        protected StarsHelper starsHelper;
        [SerializeField] 
        protected GameObject collectibleIcon;
        
        /// <summary>
        /// Receives CurrencyType.Gold for the time boost or CurrencyType.Diamonds for the score
        /// boost and must return a boxed bool, because the result is cast straight to bool.
        /// </summary>
        public Func<object, object> onBoostSelect;
        public Action onRewardButton;

        protected SceneItemLocCard card;

        /// <summary>
        /// Reads activeInHierarchy, so this reports false while a parent is inactive, even right
        /// after it was set to true.
        /// </summary>
        public bool OkButtonActive
        {
            get { return btnOk.gameObject.activeInHierarchy; }
            set { btnOk.gameObject.SetActive(value); }
        }

        public bool RewardButtonActive
	    {
	        get { return btnReward.gameObject.activeInHierarchy; }
	        set { btnReward.gameObject.SetActive(value); }
	    }

        public bool EventsEnabled
        {
            get { return uiInputEventsBlocker.EventsEnabled; }
            set { uiInputEventsBlocker.EventsEnabled = value; }
        }

        protected override void Initialize(params object[] args)
        {
            // The reward button is optional; the boost toggles are wired without a null check.
            if (btnReward != null)
                btnReward.onClick.AddListener(OnRewardPressed);

            boostTime.onValueChanged.AddListener(BoostTimeChanged);
            boostScore.onValueChanged.AddListener(BoostScoreChanged);

            card = (SceneItemLocCard) args[0];
			// Both bonus flags start cleared, and the boost handlers change them later.
			card.TimeBonus = false;
            card.ScoreBonus = false;
            titleText.text = card.GetLocalizedName();
            SetTime();
            
            // A positive ScoreToNextStar shows the points still needed; zero or less, for example
            // when no further star is left, shows the total score instead.
            if (card.ScoreToNextStar > 0)
            {
                scoreCaptionObj.text = Locale.GetString("score_to_star");
                scoreTextObj.text = card.ScoreToNextStar.NumberToString();
            }
            else
            {
                scoreCaptionObj.text = Locale.GetString("score");
                scoreTextObj.text = card.Score.NumberToString();
            }
            
            energyTextObj.text = card.PlayEnergyCost.NumberToString();
            starsHelper.SetProgress(card.Progress);
            // args[1] is formatted into the "boost_1" text, while args[2] is shown through
            // ToString with no number formatting.
            boostTimeInfoTextObj.text = Locale.GetString("boost_1").FArgs(args[1]);
            boostTimeCostTextObj.text = args[2].ToString();
            boostScoreInfoTextObj.text = Locale.GetString("boost_3").FArgs(args[3]);
            boostScoreCostTextObj.text = args[4].ToString();

            collectibleIcon.SetActive(card.Collectible);

            preview.Load(card.Name, false);
        }

        protected virtual void OnRewardPressed()
        {
            // With no handler set, the reward button just closes the window.
            if (onRewardButton != null)
                onRewardButton();
            else
                Close();
        }

        protected void BoostTimeChanged(bool value)
        {
            // Switching off never calls the callback, and with no callback set, switching on is
            // always accepted.
            if (value && onBoostSelect != null && (bool)onBoostSelect(CurrencyType.Gold) == false)
            {
                // Reverting the toggle and returning leaves the card's TimeBonus at its previous
                // value.
                boostTime.isOn = false;
                return;
            }
            
            card.TimeBonus = value;
            // The time label is redrawn after the flag changes; the score boost has no matching
            // refresh.
            SetTime();
        }

        protected void BoostScoreChanged(bool value)
        {
            if (value && onBoostSelect != null && (bool)onBoostSelect(CurrencyType.Diamonds) == false)
            {
                boostScore.isOn = false;
                return;
            }
            
            card.ScoreBonus = value;
        }

        protected void SetTime()
        {
            timeTextObj.text = card.Time.TimeToString(false);
        }
	}
}
