/*
 * Fills a collection-complete window: the localized "TextComplete" text formatted with the
 * collection's title, plus that collection's reward shown in the rewards panel.
 */
using ObleNia.ResourceSystem;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.UI;
using ObleNia;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.UI;
using Game.Windows.Common;

namespace Game.Windows
{
    public class WinCollectionComplete : WinBase
    {
        [SerializeField]
        protected GartevikText info;
        [SerializeField]
        protected RewardsPanel rewardsPanel;

        public void Show (Collections.ICollection collection)
        {
            info.text = string.Format(Locale.GetString("TextComplete"), collection.Title);
            // Rewards come from the collection's Lua table through the rewards panel.
            rewardsPanel.AddRewardFromLuaTable(collection.Reward);
        }
    }
}
