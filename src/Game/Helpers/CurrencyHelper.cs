/*
 * Spends, grants and checks player currencies held by Player, and turns Lua reward tables into
 * credits or operation lists. Pay checks or deducts first, then reports success at once, opens a
 * confirm window, or opens a shop window for the shortage, so its result arrives through
 * resultAction. ModifyCurrency is the one crediting switch that Reward and OpenGift use, and
 * Reward shares its amount parsing with ConvertToCurrencyOperations.
 */
using System;
using ObleNia;
using NLua;
using UnityEngine;
using ObleNia.CameraTools;
using ObleNia.Windows;
using Game.Windows;
using UnityEngine.UI;

namespace Game.Helpers
{
    public static class CurrencyHelper
    {
        /// <summary>
        /// resultAction can fire before Pay returns, on direct success, or later from a window
        /// callback, for confirmation or a shortage, so callers must not rely on either timing.
        /// </summary>
        public static void Pay(CurrencyType currencyType, int value, Action<bool> resultAction, bool confirmPay = true)
        {
            bool enoughCurrency;
            bool isNeedShowWinConfirmPay = false;
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    // With confirmation on, Gold and Diamonds are only compared here: 50 gold
                    // against a cost of 30 passes, and nothing is deducted until OK is pressed.
                    if (confirmPay)
                    {
                        enoughCurrency = value <= Player.Gold;
                        isNeedShowWinConfirmPay = true;
                    }
                    else
                        enoughCurrency = Player.ModifyGold(-value);
                    break;
                case CurrencyType.Diamonds:
                    if (confirmPay)
                    {
                        enoughCurrency = value <= Player.Diamonds;
                        isNeedShowWinConfirmPay = true;
                    }
                    else
                        enoughCurrency = Player.ModifyDiamonds(-value);
                    break;

                // These types ignore confirmPay and are deducted at once. A false return from the
                // Modify call sends Pay to the shortage branch.
                case CurrencyType.Stars:
                    enoughCurrency = Player.ModifyStars(-value);
                    break;
                case CurrencyType.Energy:
                    enoughCurrency = Player.ModifyEnergy(-value);
                    break;

                case CurrencyType.Hints:
                    enoughCurrency = Player.ModifyHints(-value);
                    break;

                case CurrencyType.MultiHints:
                    enoughCurrency = Player.ModifyMultiHints(-value);
                    break;

                // Unlisted types, such as XpPoints, throw before any window opens.
                default:
                    throw new ArgumentOutOfRangeException("currencyType", currencyType, null);
            }

            if (enoughCurrency)
            {
                if (isNeedShowWinConfirmPay)
                {
                    WinConfirmPay confirmWin;
                    WindowsManager.Instance.OpenWindow(out confirmWin);
                    confirmWin.SetPayment(currencyType, value);
                    // Closing without pressing OK reports false and leaves the balance unchanged.
                    confirmWin.onCloseWindow = () => { resultAction(false); };
                    confirmWin.onOkButton = () => {
                        // Cleared before Close so that the close handler cannot also report false
                        // after the payment.
                        confirmWin.onCloseWindow = null;
                        confirmWin.Close();

                        // Only Gold and Diamonds reach this switch, because only they set the
                        // confirm flag.
                        switch (currencyType)
                        {
                            case CurrencyType.Gold:
                                Player.ModifyGold(-value);
                                break;
                            case CurrencyType.Diamonds:
                                Player.ModifyDiamonds(-value);
                                break;
                            default:
                                throw new NotImplementedException(TextUtils.FArgs("CurrencyHelper: not implemented currency type '{0}'!", currencyType));
                        }
                        resultAction(true);
                    };
                }
                else
                    resultAction(true);
            }
            else
            {
                // Each shortage opens the shop window for that currency, and resultAction gets
                // false when the window closes whatever was bought, so a retry needs a new Pay
                // call.
                switch (currencyType)
                {
                    case CurrencyType.Gold:
                    case CurrencyType.Diamonds:
                        {
                            WinBank win;
                            WindowsManager.Instance.OpenWindow(out win);
                            win.onCloseWindow = () => { resultAction(false); };
                        }
                        break;
                    case CurrencyType.Hints:
                        {
                            WinBuyHints win;
                            WindowsManager.Instance.OpenWindow(out win);
                            win.onCloseWindow = () => { resultAction(false); };
                        }
                        break;
                    case CurrencyType.MultiHints:
                        {
                            WinBuyMultiHints win;
                            WindowsManager.Instance.OpenWindow(out win);
                            win.onCloseWindow = () => { resultAction(false); };
                        }
                        break;
                    case CurrencyType.Energy:
                        {
                            // Energy goes through ShowBuyEnergy with the out_of_energy tag instead
                            // of opening its window here.
                            WinBuyEnergy win = ShowBuyEnergy("out_of_energy");
                            win.onCloseWindow = () => { resultAction(false); };
                        }
                        break;
                    case CurrencyType.Stars:
                        {
                            WinNotEnoughStars win;
                            WindowsManager.Instance.OpenWindow(out win);
                            win.onCloseWindow = () => { resultAction(false); };
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("currencyType", currencyType, null);
                }
            }
        }

        /// <summary>
        /// Adds a signed amount to one balance, negative to spend. Unlike Pay and IsEnough it also
        /// accepts XpPoints, which goes to AddXp, and the results of the Modify calls are not used.
        /// </summary>
        public static void ModifyCurrency(CurrencyType currencyType, int value)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    Player.ModifyGold(value);
                    break;
                case CurrencyType.Diamonds:
                    Player.ModifyDiamonds(value);
                    break;
                case CurrencyType.Stars:
                    Player.ModifyStars(value);
                    break;
                case CurrencyType.Energy:
                    Player.ModifyEnergy(value);
                    break;
                case CurrencyType.Hints:
                    Player.ModifyHints(value);
                    break;
                case CurrencyType.MultiHints:
                    Player.ModifyMultiHints(value);
                    break;
                case CurrencyType.XpPoints:
                    Player.AddXp(value);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("currencyType", currencyType, null);
            }
        }

        /// <summary>
        /// Looks up every currency in Constants.CurrencyByName by its Lua name and credits it.
        /// Table keys that name no currency are ignored.
        /// </summary>
        public static void Reward(LuaTable table)
        {
            foreach (var currency in Constants.CurrencyByName.Values)
            {
                var value = table[currency.LuaName];
                // A missing key reads as null and is skipped without a log.
                if (value == null)
                    continue;

                // Lua numbers arrive as long or double; they are truncated toward zero, so 2.9 gives 2 and
                // 0.5 gives 0, which is skipped.
                if (value is double || value is long)
                {
                    var amount = (int)Convert.ToDouble(value);
                    if (amount <= 0)
                        continue;
                    ModifyCurrency(currency.Type, amount);
                }
                else
                {
                    // Any other value type, such as a string, is not credited; it only logs this
                    // error.
                    Debug.LogErrorFormat("CurrencyHelper.Reward(): wrong value type! '{0}' must be a double type.", currency.LuaName);
                }
            }
        }

        /// <summary>
        /// Parses the table as Reward does but returns the amounts as operations in
        /// CurrencyByName.Values order instead of crediting them. The table's key count only sets
        /// the list's starting capacity.
        /// </summary>
        public static CurrencyOperations ConvertToCurrencyOperations(LuaTable table)
        {
            var operations = new CurrencyOperations(table.Keys.Count);
            foreach (var currency in Constants.CurrencyByName.Values)
            {
                var value = table[currency.LuaName];
                if (value == null)
                    continue;

                // Same rules as Reward: only positive whole amounts from number values are kept.
                if (value is double || value is long)
                {
                    var amount = (int)Convert.ToDouble(value);
                    if (amount <= 0)
                        continue;
                    operations.Add(new CurrencyOperation(currency.Type, amount));
                }
                else
                {
                    Debug.LogErrorFormat("CurrencyHelper.ConvertToCurrencyOperations(): wrong value type! '{0}' must be a double type.", currency.LuaName);
                }
            }
            return operations;
        }

        /// <summary>
        /// Credits every gift item and only then calls Store, so a throw from ModifyCurrency for an
        /// unsupported type leaves the gift unstored.
        /// </summary>
        public static void OpenGift(Marketing.Gift gift)
        {
            foreach (var item in gift.Items)
            {
                ModifyCurrency(item.currency, item.amount);
            }

            gift.Store();
        }

        /// <summary>
        /// Reads balances without changing them, and an equal balance is enough: 10 hints against a
        /// cost of 10 gives true. XpPoints and other unlisted types throw.
        /// </summary>
        public static bool IsEnough(CurrencyType currencyType, int value)
        {
            switch (currencyType)
            {
                case CurrencyType.Gold:
                    return Player.Gold >= value;
                case CurrencyType.Diamonds:
                    return Player.Diamonds >= value;
                case CurrencyType.Stars:
                    return Player.Stars >= value;
                case CurrencyType.Energy:
                    return Player.Energy >= value;
                case CurrencyType.Hints:
                    return Player.Hints >= value;
                case CurrencyType.MultiHints:
                    return Player.MultiHints >= value;
                default:
                    throw new ArgumentOutOfRangeException("currencyType", currencyType, null);
            }
        }

        /// <summary>
        /// Opens WinBuyEnergy2, sets its UpsellTag once the window is open, and returns it typed as
        /// WinBuyEnergy. If no tag is given, the tag is null.
        /// </summary>
        public static WinBuyEnergy ShowBuyEnergy(string upsellTag = null)
        {
            WinBuyEnergy2 winBuyEnergy;
            WindowsManager.Instance.OpenWindow(out winBuyEnergy);
            winBuyEnergy.UpsellTag = upsellTag;
            return winBuyEnergy;
        }
    }
}
