/*
 * A single reward entry: an icon and a prefixed number, both tinted with one colour.
 */
using Game.Helpers;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows.Common
{
    public class RewardObject : MonoBehaviour
    {
        [SerializeField] protected GartevikImage iconImage;
        [SerializeField] protected Text iconText;
        [SerializeField] protected string iconTextPrefix;

        public GartevikImage Icon
        {
            get { return iconImage; }
        }

        public void SetReward(CurrencyType currencyType, int value, Color color)
        {
            // SetReward uses the currency's reward icon and SetIcon uses its plain icon; otherwise
            // the two methods fill the entry the same way.
            iconImage.Sprite = Constants.Currency[currencyType].RewardIconName;
            iconImage.color = color;
            // The serialized prefix goes before the formatted value; for example, prefix "x" and
            // value 5 give "x" followed by the formatted 5.
            iconText.text = iconTextPrefix + value.NumberToString();
            iconText.color = color;
        }

        public void SetIcon(CurrencyType currencyType, int value, Color color)
        {
            iconImage.Sprite = Constants.Currency[currencyType].IconName;
            iconImage.color = color;
            iconText.text = iconTextPrefix + value.NumberToString();
            iconText.color = color;
        }
    }
}
