/*
 * Tests drive purchases through BankManager and PaymentManager after booting the game, with each
 * body run through Isolated.Run. Two cases pass one data folder to two runs, so the second run
 * checks what the first saved. A product is paid for only after
 * AndroidInAppPurchaseManager.SetProductPaid marks it, and a credited purchase is taken back again
 * once validation reports False. Outcomes arrive later through events or log lines, so the tests
 * step the boot until a condition holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataAccessLayer;
using ObleNia.PaymentSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BankTests
    {
        private const string Diamonds1 = "com.landetia.haa.diamonds1";
        private const string Gold1 = "com.landetia.haa.gold1";

        // A paid purchase is credited when the store reports it, and the credit is taken back when
        // the validation server (validation.example, unreachable here) does not confirm it.
        [Fact]
        public void PacksComeFromPricesAndOnlyAPaidPurchaseIsCreditedUntilValidationFails()
        {
            Isolated.Run(PurchaseBody);
        }

        private static void PurchaseBody()
        {
            var boot = StartBank();
            Assert.Equal(new[] { 20, 120 }, BankManager.DiamondsList.Select(p => p.Amount));
            Assert.Equal(new[] { 99, 499 }, BankManager.DiamondsList.Select(p => p.Price));
            Assert.Equal(2, BankManager.DiamondsList[1].Badge);
            Assert.Equal(1000, BankManager.GoldList[0].Amount);
            Assert.Equal(5000, BankManager.CurrentBundle.Amount2);
            // Each PaymentState reported by OnPurchaseOpFinished is added here, so waiting on the
            // count waits for one purchase to end.
            var finished = new List<PaymentState>();
            BankManager.OnPurchaseOpFinished += finished.Add;
            var purchases = new PurchasesDbAccess();
            // Kept to check both the credit and its later reversal, e.g. start + 20 after payment
            // and start again after validation.
            var start = Player.Diamonds;

            // True only means the purchase started; the unpaid product then ends in Fail, with no
            // diamonds and no stored purchase.
            Assert.True(BankManager.PurchaseDonatePack(Diamonds1));
            boot.StepUntil(() => finished.Count == 1);
            Assert.Equal(PaymentState.Fail, finished[0]);
            Assert.Equal(start, Player.Diamonds);
            Assert.Equal(0, purchases.GetPurchasesCount(Diamonds1));

            // Marking the product paid lets the next purchase succeed: 20 diamonds are credited
            // and one purchase is recorded.
            AndroidInAppPurchaseManager.SetProductPaid(Diamonds1);
            Assert.True(BankManager.PurchaseDonatePack(Diamonds1));
            boot.StepUntil(() => finished.Count == 2);
            Assert.Equal(PaymentState.Success, finished[1]);
            Assert.Equal(start + 20, Player.Diamonds);
            Assert.Equal(1, purchases.GetPurchasesCount(Diamonds1));

            // Waits until validation ends; its callback logs False and the 20 diamonds are
            // removed.
            boot.StepUntil(() => !BankManager.IsTransactionInProgress, 60);
            Assert.True(boot.Logged("PaymentManager: OnValidatePurchaseCallback " + Diamonds1 + " False"));
            Assert.Equal(start, Player.Diamonds);

            // The payment was used up: the same product is not paid a second time.
            Assert.True(BankManager.PurchaseDonatePack(Diamonds1));
            boot.StepUntil(() => finished.Count == 3);
            Assert.Equal(PaymentState.Fail, finished[2]);
        }

        [Fact]
        public void AnOwnedPurchaseIsRestoredAtTheStart()
        {
            Isolated.Run(RestoreBody);
        }

        private static void RestoreBody()
        {
            // Marked paid and subscribed before Boot.Start, so the restore run at start finds the
            // product and the handler sees its completion.
            AndroidInAppPurchaseManager.SetProductPaid(Gold1);
            var credited = -1;
            BankManager.OnPurchasePackCompleted += (pack, state) => credited = Player.Gold;
            var boot = Boot.Start();
            boot.StepUntil(() => credited >= 0);
            Assert.True(boot.Logged("BankManager: Restore transaction for product: " + Gold1));
            Assert.Equal(1, new PurchasesDbAccess().GetPurchasesCount(Gold1));
            boot.StepUntil(() => !BankManager.IsTransactionInProgress, 60);
            // The restored gold pack is taken back after validation fails, e.g. gold of 1000 at
            // completion ends at 0.
            Assert.Equal(credited - 1000, Player.Gold);
        }

        [Fact]
        public void SoftPacksSpendCurrencyAndTheirCountersSurviveARestart()
        {
            // One folder for both runs, so AfterRestart reads the price and counters that BuyPacks
            // saved.
            var dataPath = Boot.NewFolder();
            Isolated.Run(BuyPacks, dataPath);
            Isolated.Run(AfterRestart, dataPath);
        }

        private static void BuyPacks(string dataPath)
        {
            Boot.Start(dataPath);
            // 20 more diamonds cover both soft packs, and zero gold makes the gold energy pack
            // unaffordable.
            Player.ModifyDiamonds(20);
            Player.ModifyGold(-Player.Gold);
            var diamonds = Player.Diamonds;
            var energy = Player.Energy;
            var hints = Player.Hints;
            var pack = BankManager.DynamicEnergyList[0];
            Assert.Equal(5, pack.Price);
            Assert.True(BankManager.PurchaseEnergy(pack));
            Assert.True(BankManager.PurchaseHints(BankManager.HintsList[0]));
            // 10 diamonds in all: the energy pack's price of 5, plus 5 for the hints pack.
            Assert.Equal(diamonds - 10, Player.Diamonds);
            Assert.Equal(energy + 10, Player.Energy);
            Assert.Equal(hints + 3, Player.Hints);
            // Recomputing after one energy purchase doubles the dynamic price from 5 to 10.
            BankManager.UpdateEnergy(true);
            Assert.Equal(10, BankManager.DynamicEnergyList[0].Price);

            // The gold pack costs 500 gold, which the player lacks: nothing is spent or counted.
            Assert.False(BankManager.PurchaseEnergy(BankManager.EnergyList[1]));
            Assert.Equal(energy + 10, Player.Energy);
            // Only the first energy purchase is counted; the refused gold purchase adds nothing.
            Assert.Equal(1, DataAccess.Instance.GlobalValueGet("energy_purchases_count", 0));
        }

        private static void AfterRestart(string dataPath)
        {
            Boot.Start(dataPath);
            // The doubled price and the hints counter come back from the saved data, not from a
            // fresh start.
            Assert.Equal(10, BankManager.DynamicEnergyList[0].Price);
            Assert.Equal(1, DataAccess.Instance.GlobalValueGet("hints_purchases_count", 0));
        }

        [Fact]
        public void UnknownProductsOverlappingPurchasesAndUnconfirmedReceiptsAreRefused()
        {
            Isolated.Run(RefusedBody);
        }

        private static void RefusedBody()
        {
            var boot = StartBank();
            var finished = new List<PaymentState>();
            BankManager.OnPurchaseOpFinished += finished.Add;
            // An unknown product is refused before any transaction starts.
            Assert.False(BankManager.Purchase("com.landetia.haa.unknown"));
            Assert.False(BankManager.IsTransactionInProgress);

            // Calling PaymentManager directly skips BankManager's check; the result for the
            // unknown product still reaches BankManager, which logs it and reports Fail.
            PaymentManager.Purchase("com.landetia.haa.unknown");
            Assert.True(boot.Logged("BankManager: Unknown transaction. Product: \"com.landetia.haa.unknown\"."));
            Assert.Equal(new[] { PaymentState.Fail }, finished);

            // While this purchase is in progress, a second one is refused; the first then ends as
            // the second entry in the list.
            Assert.True(BankManager.Purchase(Diamonds1));
            Assert.False(BankManager.Purchase("com.landetia.haa.starterpack"));
            Assert.True(boot.Logged("BankManager: Can't start a transaction"));
            boot.StepUntil(() => finished.Count == 2);

            // Parsing accepts an answer only when it reports success and its receipt names this
            // app's bundle id and the requested product.
            var request = new ValidationRequest();
            Assert.True(request.Parsing(Diamonds1, Answer(Application.identifier, Diamonds1)));
            Assert.False(request.Parsing(Diamonds1, Answer(Application.identifier, Gold1)));
            Assert.False(request.Parsing(Diamonds1, Answer("com.other.app", Diamonds1)));
            Assert.False(request.Parsing(Diamonds1, Encoding.UTF8.GetBytes("{\"success\":false,\"result\":\"bad receipt\"}")));
            // A result whose receipt is empty gives no request payload.
            var noReceipt = new PaymentResult(Diamonds1, PaymentState.Success, false, new PaymentReceipt());
            Assert.Null(request.GetRequestPayload("google", noReceipt));
        }

        /// <summary>Boots and steps on until the billing stand-in has answered the store's start.</summary>
        private static Boot StartBank()
        {
            var boot = Boot.Start();
            boot.StepUntil(() => BankManager.Initialized);
            return boot;
        }

        /// <summary>
        /// A successful server answer with a receipt naming bundleId and a single in_app entry for
        /// productId.
        /// </summary>
        private static byte[] Answer(string bundleId, string productId)
        {
            return Encoding.UTF8.GetBytes("{\"success\":true,\"result\":{\"receipt\":{\"bundle_id\":\"" + bundleId +
                "\",\"in_app\":[{\"product_id\":\"" + productId + "\"}]},\"hr_from_purchase\":1}}");
        }
    }
}
