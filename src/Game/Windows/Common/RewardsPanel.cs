/*
 * Builds a row of RewardObject entries under contentRoot, all tinted with the panel's colour,
 * either one by one or from a Lua table of currency amounts.
 */
using System.Collections.Generic;
using Game.Helpers;
using NLua;
using UnityEngine;

namespace Game.Windows.Common
{
    public class RewardsPanel : MonoBehaviour
    {
        /// <summary>
        /// Fixes the order in which AddRewardFromLuaTable shows currencies, whatever order the Lua
        /// table's keys are in.
        /// </summary>
        private static readonly CurrencyType[] CurrencyOrder = new[]
        {
            CurrencyType.XpPoints,
            CurrencyType.MultiHints,
            CurrencyType.Hints,
            CurrencyType.Diamonds,
            CurrencyType.Gold,
            CurrencyType.Energy,
        };

        [SerializeField] protected RewardObject rewardPrefab;
        [SerializeField] protected Transform contentRoot;
        [SerializeField] protected Color color;

        /// <summary>
        /// Entries in creation order; AddRewardFromLuaTable writes over them from index 0 before
        /// creating new ones.
        /// </summary>
        private readonly List<RewardObject> _rewardObjects = new List<RewardObject>(2);

        public IEnumerable<RewardObject> RewardsObjects
        {
            get { return _rewardObjects; }
        }

        public void AddReward(CurrencyType currencyType, int value)
        {
            RewardObject obj = Instantiate(rewardPrefab, contentRoot, false);
            obj.SetReward(currencyType, value, color);
            _rewardObjects.Add(obj);
        }

        public void AddIcon(CurrencyType currencyType, int value)
        {
            RewardObject obj = Instantiate(rewardPrefab, contentRoot, false);
            obj.SetIcon(currencyType, value, color);
            _rewardObjects.Add(obj);
        }

        public void AddRewardFromLuaTable(LuaTable table)
        {
            // i counts the entries written so far. For example, two existing entries and a table
            // with Diamonds 10, Gold 0 and Energy 5 update entry 0 with Diamonds and entry 1 with
            // Energy; Gold is skipped without using a slot. Entries past the last one written are
            // not changed by this method.
            int i = 0;
            foreach (var currency in CurrencyOrder)
            {
                var luaValue = table[Constants.Currency[currency].LuaName];
                if (luaValue == null)
                    continue;
                // Lua numbers arrive as long or double. The cast truncates, so 2.9 becomes 2.
                if (luaValue is double || luaValue is long)
                {
                    int value = (int)System.Convert.ToDouble(luaValue);
                    if (value <= 0)
                        continue;
                    if (i < _rewardObjects.Count)
                    {
                        _rewardObjects[i].SetReward(currency, value, color);
                    }
                    else
                    {
                        AddReward(currency, value);
                    }
                    i++;
                }
                else
                {
                    // Any other value type is logged and skipped without using an entry.
                    Debug.LogErrorFormat("RewardsPanel: wrong value type! '{0}' must be a double type.", 
                        Constants.Currency[currency].LuaName);
                }                
            }
        }
    }
}
