/*
 * Shows hint packs on buy buttons and runs the purchase flow for whichever one is clicked.
 * InitHints binds packs to buttons in order and clears any unused buttons. A click goes through
 * the virtual Purchase. On success it runs the pack's hook and the one-shot onSucceeded callback,
 * then closes the window. On failure it opens a dialog whose OK button leads to the bank.
 * WinBuyMultiHints swaps in the multi-hint list and the multi-hint purchase, and reuses everything
 * else.
 */
using System;
using System.Collections.Generic;
using Game.Bank;
using Game.Bank.UI;
using ObleNia.Windows;
using UnityEngine;
using ObleNia;
using Game.Windows.Common;
using Game.Analytics;

namespace Game.Windows
{
    public class WinBuyHints : WinBase
    {
        [SerializeField]
        protected BuyButton[] hintPacks;

        /// <summary>
        /// Called once after a successful purchase and then set to null, so it fires for one
        /// purchase per assignment.
        /// </summary>
        public Action onSucceeded;

        protected override string LocaleGroupName { get { return "BuyEnergy"; } }

        /// <summary>
        /// Calls UpdateHints before returning HintsList so the buttons reflect current bank data;
        /// overridden together with Purchase for multi-hints.
        /// </summary>
        protected virtual IList<Pack> HintsList 
        { 
            get
            {
                BankManager.UpdateHints();
                return BankManager.HintsList;
            }
        }

        protected override void Initialize(params object[] args)
        {
            base.Initialize();

            InitHints();
            onCloseButton = () =>
            {
                Statistics.Instance.Event("Cyrenix.hint_exit");
                Close();
            };
        }

        /// <summary>
        /// The single purchase point used by OnClickBuyButton, so a subclass can change what buying
        /// means without touching the click flow.
        /// </summary>
        protected virtual bool Purchase(Pack pack)
        {
            return BankManager.PurchaseHints(pack);
        }

        protected void InitHints()
        {
            var packList = HintsList;
            // Binds min(button count, pack count) buttons; for example, 3 buttons and 2 packs
            // leave button 2 reset with a null pack and handler.
            var length = Mathf.Min(hintPacks.Length, packList.Count);
            for(int ind=0; ind < length; ind++)
            {
                var package = packList[ind];
                hintPacks[ind].Init(package, OnClickBuyButton);
            }
            for (int ind = length; ind < hintPacks.Length; ind++ )
            {
                hintPacks[ind].Init(null, null);
            }
        }

        protected void OnClickBuyButton(BuyButton sender)
        {
            var package = sender.Package;
            // Unlike the energy window, this flow records no upsell analytics; a false result
            // always shows the currency dialog.
            if (Purchase(package))
            {
                if (package.OnPurchase != null)
                    package.OnPurchase.Call(null);
                if (onSucceeded != null)
                {
                    onSucceeded();
                    onSucceeded = null;
                }
                Close();
            }
            else
            {
                Win1BtnDlg win1;
                WindowsManager.Instance.OpenWindow(out win1);
                // Diamonds maps to NEED_DIAMONDS, and any other currency maps to NEED_GOLD.
                var key = package.Currency == CurrencyType.Diamonds ? "NEED_DIAMONDS" : "NEED_GOLD";
                win1.SetMessageText(LocaleManager.Instance.GetString("common", key));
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
    /// Differs from WinBuyHints only in the refresh call, the source list and the purchase call.
    /// </summary>
    public class WinBuyMultiHints : WinBuyHints
    {
        protected override IList<Pack> HintsList
        {
            get
            {
                BankManager.UpdateMultiHints();
                return BankManager.MultiHintsList;
            }
        }

        protected override bool Purchase(Pack pack)
        {
            return BankManager.PurchaseMultiHints(pack);
        }
    }
}
