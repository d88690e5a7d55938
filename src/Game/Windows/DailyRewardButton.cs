/*
 * Day tile for the daily reward window. Each setter writes straight into one serialized UI part
 * (caption, check mark, group opacity or reward icons), so all of them must be assigned in the
 * prefab.
 */
using NLua;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class DailyRewardButton : MonoBehaviour
    {
        [SerializeField] protected Text header;
        [SerializeField] protected GameObject check;
        [SerializeField] protected Common.RewardsPanel reward;
        [SerializeField] protected CanvasGroup canvasGroup;

        public string Caption
        {
            set { header.text = value; }
        }

        public bool Check
        {
            // Uses activeInHierarchy, so this reads false while a parent is inactive, even after
            // it was set to true.
            get { return check.activeInHierarchy; }
            set { check.SetActive(value); }
        }

        public float Alpha
        {
            set { canvasGroup.alpha = value; }
        }

        public void AddReward(LuaTable table)
        {
            reward.AddRewardFromLuaTable(table);
        }
    }
}
