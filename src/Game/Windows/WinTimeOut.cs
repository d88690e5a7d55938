/*
 * Out-of-time window offering extra time: a paid Ok button and an optional reward button.
 * SetParams writes the same "buy_extra_time_btn" label, formatted with the seconds, onto both
 * buttons and shows the price. Each visibility property shows or hides a button together with the
 * text that goes with it.
 */
using Game.Helpers;
using ObleNia;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Game.Windows
{
	public class WinTimeOut : WinBase
	{
        [SerializeField]
        protected GartevikButton btnReward;
        [SerializeField]
        protected Text text;
        [SerializeField]
        protected Text timeoutText;
        [SerializeField]
        protected Text priceText;

        /// <summary>
        /// The getter checks only the button, not the text shown with it.
        /// </summary>
        public bool PaidButtonActive
        {
            get { return btnOk.gameObject.activeInHierarchy; }
            set
            {
                btnOk.gameObject.SetActive(value);
                text.gameObject.SetActive(value);
            }
        }

        public bool RewardButtonActive
	    {
	        get { return btnReward.gameObject.activeInHierarchy; }
	        set
	        {
                btnReward.gameObject.SetActive(value);
                timeoutText.gameObject.SetActive(value);
	        }
	    }

        /// <summary>
        /// When this is null, pressing the reward button does nothing and the window stays open.
        /// </summary>
        public System.Action onRewardButton;
        
        protected override void Initialize(params object[] args)
        {
            base.Initialize(args);
            if (btnReward != null)
                btnReward.onClick.AddListener(OnRewardPressed);
        }
        
        private void OnRewardPressed()
        {
            if (onRewardButton != null)
                onRewardButton();
        }
        
        public void SetParams(int seconds, int price)
        {
            string buttonText = Locale.GetString("buy_extra_time_btn").FArgs(seconds);
            ((GartevikTextButton)btnOk).Text = buttonText;
            if (btnReward != null)
                ((GartevikTextButton)btnReward).Text = buttonText;
            priceText.text = price.NumberToString();
        }
    }
}
