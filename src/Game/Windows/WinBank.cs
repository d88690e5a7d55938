/*
 * Bank window that lists diamond packs, gold packs and a starter bundle from BankManager and
 * starts a purchase when one is clicked. The tables are filled at once from the current lists and
 * again when the store reports its first initialization. A purchase opens the waitTransaction
 * overlay, and a successful result runs onSucceeded once and closes the bank. A spinner resource
 * is loaded when the window opens and released in OnDestroy.
 */
using Game.Analytics;
using Game.Bank;
using Game.Bank.UI;
using ObleNia.ResourceSystem;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Windows
{
    public class WinBank : WinBase
    {
        [SerializeField] protected BundleButton bundleButton;
        [SerializeField] protected DonatePackButton[] diamondsPacks;
        [SerializeField] protected DonatePackButton[] goldPacks;
        [SerializeField] protected WaitTransaction waitTransaction;
        /// <summary>
        /// Called at most once, after the first successful purchase, and then cleared.
        /// </summary>
        public System.Action onSucceeded;

        protected override void Initialize(params object[] args)
        {
            base.Initialize();

            LoadResources();
            InitDiamondsTable();
            InitGoldTable();
            InitStarterPack();

            // The handler is attached before InitStore, so an event raised during that call is
            // still received.
            BankManager.OnStoreInited += OnStoreInited;
            BankManager.InitStore();

            // Closing through the close button also sends the bank exit event.
            onCloseButton = () =>
            {
                Statistics.Instance.Event("Cyrenix.bank_exit");
                Close();
            };
        }

        protected override void OnDestroy()
        {
            UnLoadResources();
            base.OnDestroy();
        }

        private void InitDiamondsTable()
        {
            var list = BankManager.DiamondsList;

            // Buttons are filled up to the shorter of the two lengths; any extra buttons get null
            // info and no handler. For example, 6 buttons and 4 packs fill buttons 0 to 3 and
            // clear 4 and 5.
            int count = Mathf.Min(diamondsPacks.Length, list.Count);
            for (int i = 0; i < count; i++)
            {
                var info = list[i];
                var btn = diamondsPacks[i];
                btn.Init(info, OnClickDonatePackButton);
                btn.SetBadge(info.Badge);
                // A pack whose info is not Valid stays in place but cannot be clicked.
                btn.Interactable = info.Valid;
            }

            for (int i = count; i < diamondsPacks.Length; i++)
            {
                diamondsPacks[i].Init(null, null);
            }
        }

        private void InitGoldTable()
        {
            var list = BankManager.GoldList;

            int count = Mathf.Min(goldPacks.Length, list.Count);
            for (int i = 0; i < count; i++)
            {
                var info = list[i];
                var btn = goldPacks[i];
                btn.Init(info, OnClickDonatePackButton);
                btn.SetBadge(info.Badge);
                btn.Interactable = info.Valid;
            }

            for (int i = count; i < goldPacks.Length; i++)
            {
                goldPacks[i].Init(null, null);
            }
        }

        private void InitStarterPack()
        {
            var bundle = BankManager.CurrentBundle;
            bundleButton.Init(bundle, OnClickBundleButton);
            bundleButton.Interactable = bundle.Valid;
        }


        private void OnStoreInited(bool firstInited)
        {
            // Unsubscribes on the first call, so only the first store report is handled, and the
            // tables are rebuilt only when that report has firstInited set.
            BankManager.OnStoreInited -= OnStoreInited;

            if (!firstInited) return;

            InitDiamondsTable();
            InitGoldTable();
            InitStarterPack();
        }
        
        private void OnClickDonatePackButton(BuyButton sender)
        {
            // Подписаться на событие
            sender.Subscribe();
            // Вызвать покупку
            waitTransaction.Open();
            
            waitTransaction.onResult = TransactionResult;
            // If the purchase cannot start, the overlay closes with false and the button's
            // subscription is undone.
            if (!BankManager.PurchaseDonatePack(sender.Package.ProductId))
            {
                waitTransaction.Close(false);
                sender.Unsubscribe();
            }
        }
        
        private void OnClickBundleButton(BundleButton sender)
        {
            sender.Subscribe();
            waitTransaction.Open();
            waitTransaction.onResult = TransactionResult;
            
            if (!BankManager.PurchaseBundle(sender.Bundle.ProductId))
            {
                waitTransaction.Close(false);
                sender.Unsubscribe();
            }
        }

        private void TransactionResult(bool result)
        {
            // A failed result keeps the bank open.
            if (!result) return;

            if (onSucceeded != null)
            {
                onSucceeded();
                onSucceeded = null;
            }

            Close();
        }

        private void LoadResources()
        {
            // Paired with UnLoadResources, which uses the same key, owner and flags.
            ResManagerProvider.Get<IGraphUiResource>().LoadResource("spinner_white", this, false, true);
        }

        private void UnLoadResources()
        {
            ResManagerProvider.Get<IGraphUiResource>().UnLoadResource("spinner_white", this, false, true);
        }
    }
}
