/*
 * Login-bonus tests boot with four dogs and a bonus last taken an hour ago. They check the coins
 * the popup shows and pays, the ad that doubles them, and the local notification booked when the
 * app goes to the background and cancelled on return.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class LoginBonusTests
    {
        /// 4 匹の仲間と、一時間前のボーナス: 60 分 × 4 / 4 = 60 コイン
        static Game Returning() => new Game(() =>
        {
            Game.TutorialDone();
            SaveData.SetClass("Dog", new ListItemData { ownedNum = 4 });
            // The invariant culture makes the saved time parse the same way on any machine.
            SaveData.SetString("lastBonusTime", (DateTime.Now - TimeSpan.FromMinutes(60)).ToString(System.Globalization.CultureInfo.InvariantCulture));
        });

        [Fact]
        public void AReturningPlayerGetsTheCoinsForTheTimeAwayThenTheHomeScreen()
        {
            using var game = Returning();
            game.Wait(2.5f);
            var popup = game.Find<PopupController>();
            Assert.True(game.Shown("loginBonus"));
            Assert.Equal("60", popup.ernedCoin.text);
            Assert.Equal("60 coins have piled up while you were away!", popup.ernedCoinDescription.text);
            Assert.False(game.Shown("homeUI"));
            game.Do("click getCoinButton\nwait 1");
            Assert.Equal(1060, game.Get<PointManager>().CoinOwned.Value);
            // Taking the bonus stores about the current time as the new lastBonusTime.
            Assert.InRange((DateTime.Now - DateTime.Parse(SaveData.GetString("lastBonusTime"))).TotalMinutes, 0, 1);
            Assert.False(game.Shown("loginBonus"));
            Assert.True(game.Shown("homeUI"));
        }

        [Fact]
        public void WatchingAnAdDoublesTheBonus()
        {
            using var game = Returning();
            game.Do("wait 2.5\nclick getCoinTwiceButton\nwait 4");
            // The doubled 120 is added, and the popup shows it.
            Assert.Equal(1120, game.Get<PointManager>().CoinOwned.Value);
            Assert.Equal("120", game.Find<PopupController>().ernedCoin.text);
            game.Do("click getCoinCloseButton\nwait 1");
            Assert.True(game.Shown("homeUI"));
        }

        [Fact]
        public void GoingToTheBackgroundBooksTheBonusNotificationAndComingBackCancelsIt()
        {
            using var game = Returning();
            game.Do("wait 2.5\npause");
            var booked = UniLocalNotification.Registered.Single();
            Assert.Equal("PARADE!", booked.title);
            // The booked message counts 180 coins, three times the 60 the popup shows.
            Assert.Equal("180 coins have piled up while you were away!", booked.message);
            // 7200 seconds is two hours; the lower bound leaves room for the time boot took.
            Assert.InRange(booked.seconds, 7190, 7200);
            game.Do("resume");
            Assert.Empty(UniLocalNotification.Registered);
        }
    }
}
