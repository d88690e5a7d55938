/*
 * Shows the rewards of a deeplink gift. A valid gift hides the base OK button and makes the claim
 * button call OnOkPressed. An expired gift shows the expired text and hides the claim controls.
 * Its items are listed in both cases.
 */
using Game.Marketing;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class WinDeeplinkReward : WinBase
    {
        [SerializeField] protected GartevikTextButton btnClaim;
        [SerializeField] protected Common.RewardsPanel rewardsPanel;
        [SerializeField] protected ScrollRect scrollRect;
        [SerializeField] protected GameObject rewardCaption;
        [SerializeField] protected GartevikText infoText;

        protected override void Initialize(params object[] args)
        {
            var gift = (Gift) args[0];
            if (gift.IsValid)
            {
                infoText.text = Locale.GetString("text");
                btnOk.gameObject.SetActive(false);
                btnClaim.onClick.AddListener(OnOkPressed);
            }
            else
            {
                infoText.text = Locale.GetString("rewardexpired");
                rewardCaption.SetActive(false);
                btnClaim.gameObject.SetActive(false);
            }

            for (int i = 0; i < gift.Items.Count; i++)
            {
                var item = gift.Items[i];
                rewardsPanel.AddReward(item.currency, item.amount);
            }

            // The scroll resets to normalized zero, the bottom-left of the content, after the
            // items are added.
            scrollRect.normalizedPosition = Vector2.zero;
        }
    }
}
