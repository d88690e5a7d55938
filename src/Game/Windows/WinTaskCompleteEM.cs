/*
 * Completion variant of the task window: args[0] is the Task and args[1] is a LuaTable of rewards
 * for the rewards panel. It reuses InitInfo, skips InitItems, and looks up the description under
 * the "_Complete_" suffix instead.
 */
using Game.ChapterTasks;
using Game.Windows.Common;
using NLua;
using UnityEngine;

namespace Game.Windows
{
    public class WinTaskCompleteEM : WinTaskInfoEM
    {
        [SerializeField]
        protected RewardsPanel rewardsPanel;

        protected override void Initialize(params object[] args)
        {
            InitInfo((Task) args[0]);
            rewardsPanel.AddRewardFromLuaTable((LuaTable) args[1]);
        }

        protected override string TextLocKeySuffix => "_Complete_";
    }
}
