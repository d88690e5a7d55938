/*
 * Shows a location-unlocked dialog: SetReward asks the current chapter's Lua context for the
 * scene's reward table, fills the rewards panel, disposes the table and then loads the location
 * preview.
 */
using Game.Windows.Common;
using ObleNia.Chapters;
using ObleNia.Windows;
using NLua;
using UnityEngine;

namespace Game.Windows
{
    // 4.1 Location unlocked windows
    public class WinRoomUnlocked : WinBase
    {
        [SerializeField]
        protected LocationPreview preview;

        [SerializeField]
        protected RewardsPanel rewardPanel;

        public void SetReward(string sceneName)
        {
            LuaTable roomData;
            // The reward table is returned through the out parameter.
            ChaptersManager.Instance.CurChapterLuaContext.CallFunction("helpers.GetReward", out roomData, sceneName);

            rewardPanel.AddRewardFromLuaTable(roomData);

            // destroy lua object since we have finished with it
            roomData.Dispose();

            preview.Load(sceneName);
        }
    }
}
