/*
 * Game-wide constants: the name of a Lua puzzle callback, a scene name, and two lookup tables that
 * give each currency type its Lua name and icon names, one keyed by type and one by Lua name. The
 * by-name table is built from the by-type table, so their entries always agree.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public static class Constants
    {
        public const string PuzzleCompleteFuncName = "extern_OnPuzzleSolved";

        /// <summary>
        /// Chaining to this() zero-initialises the struct so the constructor can assign its
        /// auto-properties.
        /// </summary>
        public struct CurrencyInfo
        {
            public CurrencyInfo(CurrencyType type, string luaName, string iconName, string rewardIconName)
                : this()
            {
                Type = type;
                LuaName = luaName;
                IconName = iconName;
                RewardIconName = rewardIconName;
            }

            public CurrencyType Type { get; private set; }
            public string LuaName { get; private set; }
            public string IconName { get; private set; }
            public string RewardIconName { get; private set; }
        }

        /// <summary>
        /// Seven currency types are listed; CurrencyType.Unknown is not, so indexing it throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<CurrencyType, CurrencyInfo> Currency = new Dictionary<CurrencyType, CurrencyInfo>()
        {
            { CurrencyType.XpPoints, new CurrencyInfo(CurrencyType.XpPoints, "xp_points", "xp_points_icon", "xp_points_reward") },
            { CurrencyType.Hints, new CurrencyInfo(CurrencyType.Hints, "hints", "hints_icon", "hints_reward") },
            { CurrencyType.MultiHints, new CurrencyInfo(CurrencyType.MultiHints, "multi_hints", "multi_hints_icon", "multi_hints_reward") },
            { CurrencyType.Diamonds, new CurrencyInfo(CurrencyType.Diamonds, "diamonds", "diamonds_icon", "diamonds_reward") },
            { CurrencyType.Gold, new CurrencyInfo(CurrencyType.Gold, "gold", "gold_icon", "gold_reward") },
            { CurrencyType.Energy, new CurrencyInfo(CurrencyType.Energy, "energy", "energy_icon", "energy_reward") },
            { CurrencyType.Stars, new CurrencyInfo(CurrencyType.Stars, "stars", "stars_icon", "stars_reward") },
        };

        /// <summary>
        /// Static initializers run in textual order, so this table must follow Currency, which it
        /// reads; lookup ignores case, so "Gold" and "gold" both find the gold entry.
        /// </summary>
        public static readonly Dictionary<string, CurrencyInfo> CurrencyByName = new Dictionary<string, CurrencyInfo>(StringComparer.OrdinalIgnoreCase)
        {
            { Currency[CurrencyType.XpPoints].LuaName, Currency[CurrencyType.XpPoints] },
            { Currency[CurrencyType.Hints].LuaName, Currency[CurrencyType.Hints] },
            { Currency[CurrencyType.MultiHints].LuaName, Currency[CurrencyType.MultiHints] },
            { Currency[CurrencyType.Diamonds].LuaName, Currency[CurrencyType.Diamonds] },
            { Currency[CurrencyType.Gold].LuaName, Currency[CurrencyType.Gold] },
            { Currency[CurrencyType.Energy].LuaName, Currency[CurrencyType.Energy] },
            { Currency[CurrencyType.Stars].LuaName, Currency[CurrencyType.Stars] },
        };

        public const string CaseScreenScene = "case_screen";
    }
}
