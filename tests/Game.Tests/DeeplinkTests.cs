/*
 * Sends deeplinks into TelvatraManager.OnDeepLinkReceived and checks where each kind ends up: the
 * gift queue, the sale queue, Lua callbacks, or a URL to open. GiftLink builds gift links in the
 * crc-signed, xor-ed, base64 form the parser reads, so tests can vary the data and whether it is
 * signed. The gift tests share one folder across two runs to check that a granted gift is
 * remembered.
 */
using System;
using System.Globalization;
using System.Text;
using Game.Helpers;
using Game.Marketing;
using ObleNia;
using Telvatra.Core;
using Xunit;

namespace Game.Tests
{
    public class DeeplinkTests
    {
        [Fact]
        public void LinksOfEachKindReachTheirHandlersAndASaleIsBought()
        {
            Isolated.Run(EachKindBody);
        }

        [Fact]
        public void AGiftLinkIsStoredOnceAndNotGrantedTwice()
        {
            var dataPath = Boot.NewFolder();
            Isolated.Run(FirstGift, dataPath);
            Isolated.Run(SameGiftAfterRestart, dataPath);
        }

        [Fact]
        public void MalformedLinksAndGiftsThatAreNotThePlayersAreRejected()
        {
            Isolated.Run(MalformedBody);
        }

        private static void EachKindBody()
        {
            // The gift link opens the game, as the host's --deeplink hands it on.
            var boot = Boot.Start(launchLink: "haa://" + GiftLink("dt=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&gold=100&hints=2"));
            var lua = LuaAppScriptReflection.LuaHelper.LuaObject;
            // Both Lua handlers are replaced with ones that store their arguments in globals, read
            // back below through lua[...].
            lua.DoString("function extern_OnRpcmDeeplink(r, h) rpcm = r .. ':' .. h end " +
                         "function extern_OnInAppMessageButtonClick(v) custom = v end");
            // The hours read the same on a device whose decimal separator is a comma.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, yet the hours 1.5 must still reach Lua as 1.5.
            // The original culture is put back right after.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Send("haa://rpcm?reduceto=3&hrs=1.5");
            CultureInfo.CurrentCulture = culture;
            Send("haa://open_bank");
            Send("https://example.com/page");
            Assert.Equal("3:1.5", lua["rpcm"]);
            Assert.Equal("open_bank", lua["custom"]);
            Assert.True(boot.Logged("Application.OpenURL: https://example.com/page"));
            var gift = GiftQueue.GetNext();
            Assert.True(gift.IsValid);
            Assert.Equal("Gold: 100; Hints: 2", gift.ToString());

            // The sale queue buys the linked product through the bank (the billing stand-in answers
            // unpaid), then takes the next sale.
            boot.StepUntil(() => BankManager.Initialized);
            // The short pid is expanded to a full product id, as the purchase log line shows.
            // DoTransaction empties the queue at once, and the purchase then ends as Fail, so no
            // diamonds arrive.
            Send("haa://sale?pid=diamonds1");
            Assert.False(SaleQueue.Empty);
            SaleQueue.DoTransaction();
            Assert.True(SaleQueue.Empty);
            boot.StepUntil(() => boot.Logged("OnPurchaseEndCallback com.landetia.haa.diamonds1 Fail"));
            Assert.Equal(0, Player.Diamonds);
            // After the failed purchase, the queue accepts a new sale.
            Assert.True(SaleQueue.Set("com.landetia.haa.gold1"));
        }

        private const string GiftData = "dt=20200101120000&gold=100";

        private static void FirstGift(string dataPath)
        {
            Boot.Start(dataPath);
            // The same link is sent twice but yields one gift. After it is opened the queue is
            // empty and gold is 100.
            Send(GiftLink(GiftData));
            Send(GiftLink(GiftData));
            CurrencyHelper.OpenGift(GiftQueue.GetNext());
            Assert.True(GiftQueue.Empty);
            Assert.Equal(100, Player.Gold);
        }

        private static void SameGiftAfterRestart(string dataPath)
        {
            Boot.Start(dataPath);
            Send(GiftLink(GiftData));
            // After the restart the same gift reads as not valid and gold stays 100, so the
            // granted gift is kept in the saved data.
            Assert.False(GiftQueue.GetNext().IsValid);
            Assert.Equal(100, Player.Gold);
        }

        private static void MalformedBody()
        {
            var boot = Boot.Start();
            Send("gift?not base64!");
            // Sent unsigned, so the only crc is the bogus one carried in the data, and the check
            // fails.
            Send(GiftLink(GiftData + "&crc=12345", false));
            Send(GiftLink("gold=100"));
            Send(GiftLink("dt=20200101120000&gold=many"));
            Send("sale?pid");
            Send("rpcm?reduceto=3&hrs=soon");
            Assert.True(GiftQueue.Empty);
            Assert.True(SaleQueue.Empty);
            Assert.True(boot.Logged("Deeplink 'gift?not base64!' has wrong format!"));
            Assert.True(boot.Logged("Deeplink: wrong crc!"));
            Assert.True(boot.Logged("Gift couldn't be created because 'dt' parameter doesn't exist!"));
            Assert.True(boot.Logged("Wrong currency format: 'gold=many'"));
            Assert.True(boot.Logged("Something wrong with rpcm deeplink parameters"));

            // One gift is stamped long ago with an lt of 24, and the other names another uuid.
            // Both are still queued but read as not valid.
            Send(GiftLink("dt=20200101120000&lt=24&gold=100"));
            Send(GiftLink("dt=" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "&uuid=someone-else&gold=100"));
            Assert.False(GiftQueue.GetNext().IsValid);
            Assert.False(GiftQueue.GetNext().IsValid);

            boot.StepUntil(() => BankManager.Initialized);
            // An unknown pack passes the link format, but the expanded product id is rejected at
            // the transaction and the queue is emptied anyway.
            Send("sale?pid=nosuchpack");
            SaleQueue.DoTransaction();
            Assert.True(SaleQueue.Empty);
            Assert.True(boot.Logged("Sale deeplink: Wrong product id: 'com.landetia.haa.nosuchpack'!"));
        }

        private static void Send(string link)
        {
            TelvatraManager.Instance.OnDeepLinkReceived(link);
        }

        /// <summary>A gift link as Deeplink reads it: the data and its crc, xor-ed, in base64.</summary>
        private static string GiftLink(string data, bool sign = true)
        {
            // The crc starts from a fixed seed and xors in each character's code plus its index.
            // In dt=..., 'd' (100) at index 0 xors in 100, then 't' (116) at index 1 xors in 117.
            uint crc = 1597463007;
            for (var i = 0; i < data.Length; i++)
                crc ^= (uint)(data[i] + i);
            var bytes = Encoding.ASCII.GetBytes(sign ? data + "&crc=" + crc : data);
            // The mask alternates between bytes: 170 on even indexes and 170 ^ 255 = 85 on odd
            // ones.
            byte xor = 170;
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= xor;
                xor ^= 255;
            }
            return "gift?" + Convert.ToBase64String(bytes);
        }
    }
}
