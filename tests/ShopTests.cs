/*
 * Tests the coin shop and ad rewards against a store that answers unpaid unless the next purchase
 * is approved. Coins are read before buying, so the assertions compare against the balance at that
 * moment rather than a fixed starting amount. The ad test checks the hourly limit again under a
 * different culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class ShopTests
    {
        [Fact]
        public void TheDoublerPurchaseIsAnsweredUnpaidAndGrantsNothing()
        {
            using var game = Play.StartBattle();
            game.OpenCoinShopFromTheResult();
            Assert.Equal("$0.99", game.Find<CoinShopController>().doublerCost.text);
            int coins = game.Get<PointManager>().CoinOwned.Value;
            game.Do("click buyDoublerButton\nwait 1.5");
            Assert.Contains("store: unpaid coindoubler", game.Events);
            Assert.DoesNotContain("coindoubler", SaveData.GetList("purchasedShopItem", new List<string>()));
            Assert.Equal(coins, game.Get<PointManager>().CoinOwned.Value);
            // After a refused purchase the coin shop is closed.
            Assert.False(game.Shown("CoinShop"));
        }

        [Fact]
        public void APurchaseTheStoreApprovesGrantsTheDoublerAndItsCoins()
        {
            using var game = Play.StartBattle();
            game.OpenCoinShopFromTheResult();
            int coins = game.Get<PointManager>().CoinOwned.Value;
            // Approval applies only to the next purchase, so it is set right before the click.
            UnityEngine.Purchasing.UnityPurchasing.ApproveNextPurchaseForTest();
            game.Do("click buyDoublerButton\nwait 1.5");
            Assert.Contains("coindoubler", SaveData.GetList("purchasedShopItem", new List<string>()));
            // The doubler grants 5000 coins on top of the balance read before buying.
            Assert.Equal(coins + 5000, game.Get<PointManager>().CoinOwned.Value);
        }

        [Fact]
        public void EarnByAdGivesAThousandCoinsThenWaitsAnHour()
        {
            using var game = new Game(Game.TutorialDone);
            // Do returns a message when its target is not on screen, because from home the ad
            // button is only reached after opening the member panel.
            Assert.Equal("(earnByAdButton is not shown)\n", game.Do("wait 2.5\nclick earnByAdButton"));
            game.Do("click memberButton\nwait 1.5\nclick earnByAdButton\nwait 4");
            Assert.Equal(2000, game.Get<PointManager>().CoinOwned.Value);
            // 端末の地域が変わっても、1 時間は待つ
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // The Thai culture uses the Buddhist calendar by default, so dates written or read
            // with the current culture shift by 543 years, yet the second ad attempt must still be
            // refused.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                game.Do("back\nwait 1\nclick memberButton\nwait 1.5\nclick earnByAdButton\nwait 4");
                // Coins stay at 2000, so no second reward was given within the hour.
                Assert.Equal(2000, game.Get<PointManager>().CoinOwned.Value);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        }
    }
}
