/*
 * Shows a window of energy packs on buy buttons and runs the purchase flow for whichever one is
 * clicked. Initialize refreshes the bank data and binds each button to a pack in order. Any button
 * without a pack is cleared. A successful click runs the pack's purchase hook and the one-shot
 * onSucceeded callback, logs upsell analytics when a tag is set, and closes the window. A failed
 * purchase opens a one-button dialog asking for more currency, and its OK button opens the bank
 * window. WinBuyEnergy2 changes only the pack source and the locale group.
 */
using System;
using System.Collections.Generic;
using Game.Bank;
using Game.Bank.UI;
using Game.Analytics;
using UnityEngine;
using ObleNia;
using ObleNia.ResourceSystem;
using ObleNia.Windows;
using ObleNia.Audio;
using Game.Windows.Common;

namespace Game.Windows
{
    public class WinBuyEnergy : WinBase
    {
        /// <summary>
        /// Bound in index order to the entries of EnergyList; buttons beyond the list length are
        /// reset with no pack and no handler.
        /// </summary>
        [SerializeField]
        protected BuyButton[] energyPacks;


        /// <summary>
        /// Invoked at most once: it is set to null right after a successful purchase calls it, so
        /// later purchases in the same window do not call it again unless it is reassigned.
        /// </summary>
        public Action onSucceeded;

        // used for analytics
        public string UpsellTag { get; set; }

        /// <summary>
        /// Reports the close under the current upsell tag, for example tag "x" gives
        /// "dialog.upsell.x.close", and then clears the tag so the same opening cannot be reported
        /// twice.
        /// </summary>
        public override void OnClose()
        {
            if (!string.IsNullOrEmpty(UpsellTag))
            {
                Statistics.Instance.Event(string.Format("dialog.upsell.{0}.close", this.UpsellTag));
                UpsellTag = null;
            }
        }

        /// <summary>
        /// Refreshes the bank's energy data with UpdateEnergy(false) before returning the list, so
        /// each read reflects the current state; subclasses replace both the refresh and the source
        /// list.
        /// </summary>
        protected virtual IList<Pack> EnergyList
        {
            get
            {
                BankManager.UpdateEnergy(false);
                return BankManager.EnergyList;
            }
        }

        protected override void Initialize(params object[] args)
        {
            base.Initialize();

            InitEnergy();

            onCloseButton = () =>
            {
                Statistics.Instance.Event("Cyrenix.energybank_exit");
                Close();
            };
        }

        protected void InitEnergy()
        {
            var packList = EnergyList;
            // Binds only as many packs as there are buttons: with 4 buttons and 3 packs, buttons 0
            // to 2 get packs and button 3 is cleared by the next loop; with 5 packs, the last two
            // are not shown.
            var length = Mathf.Min(energyPacks.Length, packList.Count);
            for (int ind = 0; ind < length; ind++)
            {
                var package = packList[ind];
                energyPacks[ind].Init(package, OnClickBuyButton);
            }
            for (int ind = length; ind < energyPacks.Length; ind++)
            {
                energyPacks[ind].Init(null, null);
            }
        }

        protected void OnClickBuyButton(BuyButton sender)
        {
            var package = sender.Package;
            // A false result is treated as not enough currency; the else branch only picks the
            // message by the pack's currency.
            if (BankManager.PurchaseEnergy(package))
            {
                if (package.OnPurchase != null)
                    package.OnPurchase.Call(0);
                if (onSucceeded != null)
                {
                    onSucceeded();
                    onSucceeded = null;
                }
                if (!string.IsNullOrEmpty(UpsellTag))
                {
                    var stat = Statistics.Instance;
                    // The Value payload is added before the event is sent; the event name joins
                    // the tag and the pack name, for example "dialog.upsell.x.<pack name>".
                    stat.AddEventPayload("Value", package.Price);
                    stat.Event(string.Format("dialog.upsell.{0}.{1}", UpsellTag, package.Name));
                    UpsellTag = null;
                }
                
                Close();
            }
            else
            {
                Win1BtnDlg win1;
                WindowsManager.Instance.OpenWindow(out win1);
                // Diamonds selects NEED_DIAMONDS, and every other currency falls back to
                // NEED_GOLD.
                var key = package.Currency == CurrencyType.Diamonds ? "NEED_DIAMONDS" : "NEED_GOLD";
                win1.SetMessageText(LocaleManager.Instance.GetString("common", key));
                // OK closes the dialog first and then opens the bank, so the two windows are not
                // shown together.
                win1.onOkButton = () =>
                {
                    win1.Close();
                    WinBank winBank;
                    WindowsManager.Instance.OpenWindow(out winBank);
                };
            }
        }
    }

    /// <summary>
    /// Same window logic, but it draws packs from the dynamic energy list and reads its texts from
    /// the "BuyEnergy" locale group.
    /// </summary>
    public class WinBuyEnergy2 : WinBuyEnergy
    {
        protected override string LocaleGroupName { get { return "BuyEnergy"; } }

        protected override IList<Pack> EnergyList
        {
            get 
            {
                // Passes true to UpdateEnergy here, where the base class passes false.
                BankManager.UpdateEnergy(true);
                return BankManager.DynamicEnergyList;
            }
        }
    }
}
