/*
 * Battle tests start a game with tutorial-done save data through Play.StartBattle. They step the
 * engine until the BeatChecker holds the enemy's beats, answer those beats with the Play helpers,
 * and check the battle data, markers, drone, UFO and coins. Every frame loop has a cap, so a state
 * that never arrives ends the loop and the next assertion reports it. Each Game sits in a using
 * block, so an exception logged during the test fails it at disposal.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class BattleTests
    {
        [Fact]
        public void TheEnemyPlaysItsPatternAndARepeatOnTheBeatScoresThePointWithItsRates()
        {
            using var game = Play.StartBattle();
            var checker = game.Get<BeatChecker>();
            // Steps one frame at a time until two enemy beats are queued, for at most 1200 frames.
            for (int f = 0; f < 1200 && checker.enemyBeats.Count < 2; f++) Engine.Step();
            string enemy = game.Battle().enemyId;
            // The short wait lets the pattern's sounds reach the event log before the checks.
            game.Wait(0.1f);
            Assert.Contains("sound: " + enemy + " kick", game.Events);
            Assert.Contains("sound: " + enemy + " snare", game.Events);
            // The markers must appear in the pattern's order: down first, then up.
            Assert.Equal(new[] { "MarkerDown(Clone)", "MarkerUp(Clone)" }, game.Find<MarkerController>().GetComponentsInChildren<MoleController>().Select(m => m.name));
            // RepeatPattern returns how many enemy beats it answered; both land exactly on the
            // beat, so they count only in the first entry of eachRate.
            Assert.Equal(2, game.RepeatPattern());
            Assert.Equal(1, game.Battle().pointCounter.Value);
            Assert.Equal(new[] { 2, 0, 0 }, game.Battle().eachRate);
            Assert.Equal("1", game.Find<ScreenController>().point.text);
        }

        [Fact]
        public void OnABlindTurnTheDroneFliesInOverThePlayer()
        {
            using var game = Play.StartBattle();
            // Setting turnNum before the enemy plays makes the coming turn the one the test treats
            // as blind; the drone is checked once the state reaches EnemyPlaying.
            game.Battle().turnNum = 16;
            for (int f = 0; f < 1200 && game.Battle().battleState.Value != BattleState.EnemyPlaying; f++) Engine.Step();
            var drone = game.Find<DroneController>();
            Assert.Equal(Vector3.one, drone.droneBlinde.transform.localScale);
            // 飛んできて、1 小節のあいだ留まる
            game.Wait(4);
            Assert.Equal(drone.Field<Vector3>("targetPos"), drone.droneBlinde.transform.localPosition);
        }

        [Fact]
        public void RatesFollowHowCloseToTheBeatTheInputIs()
        {
            using var game = Play.StartBattle();
            var checker = game.Get<BeatChecker>();
            for (int f = 0; f < 1200 && checker.enemyBeats.Count < 2; f++) Engine.Step();
            var beats = checker.enemyBeats.OrderBy(kv => kv.Key).ToList();
            // Offsets are in beats: the first input comes 0.45 late and the second 0.8 early, and
            // each is expected to count in a different, lower rate entry.
            game.ActOnBeat(beats[0].Key, beats[0].Value, 0.45f);
            game.Wait(0.05f);
            game.ActOnBeat(beats[1].Key, beats[1].Value, -0.8f);
            game.Wait(0.1f);
            Assert.Equal(new[] { 0, 1, 1 }, game.Battle().eachRate);
            Assert.Equal(1, game.Battle().pointCounter.Value);
        }

        [Fact]
        public void AWrongMoveThenAMissedTurnBringTheUfoOverThePlayerAndEndTheGame()
        {
            using var game = Play.StartBattle();
            var checker = game.Get<BeatChecker>();
            var ufo = game.Find<UFOController>();
            for (int f = 0; f < 1200 && checker.enemyBeats.Count < 2; f++) Engine.Step();
            var first = checker.enemyBeats.OrderBy(kv => kv.Key).First();
            // Sends a swipe other than the one the beat asks for: down (2), or up (8) when the
            // beat already wants down.
            game.ActOnBeat(first.Key, first.Value == 2 ? 8 : 2);
            game.Wait(1.5f);
            Assert.Equal(0, game.Battle().pointCounter.Value);
            Assert.True(ufo.IsReachPlayer.Value);
            Assert.False(ufo.IsOverPlayer.Value);
            // Waits for the next enemy pattern, then lets the whole turn pass with no input.
            for (int f = 0; f < 1800 && checker.enemyBeats.Count == 0; f++) Engine.Step();
            // Reseeding Unity's random generator just before the long wait fixes the random
            // choices made during it.
            Random.InitState(1);
            game.Wait(8);
            Assert.True(ufo.IsOverPlayer.Value);
            Assert.Equal(BattleState.GameOver, game.Battle().battleState.Value);
            Assert.True(game.Shown("gameOver"));
        }
    
        [Fact]
        public void AMissedCoinBeatIsMarkedAndOneActedOnGivesACoin()
        {
            using var game = Play.StartBattle();
            var checker = game.Get<BeatChecker>();
            int missed = 0;
            // Counts the coin beats the player lets pass; the loop below runs until the first one.
            checker.failCoinStream.Subscribe(_ => missed++);
            for (int f = 0; f < 3600 && missed == 0; f++) Engine.Step();
            // Waiting four TimePer16Beat periods plus a little gives the missed marker time to get
            // its Ignore trigger.
            game.Wait(GameManager.TimePer16Beat * 4 + 0.05f);
            Assert.Contains(game.Find<MarkerController>().GetComponentsInChildren<MoleController>(), m => m.name.StartsWith("MarkerCoin") && m.GetComponent<Animator>().triggers.Contains("Ignore"));
            int coinsBefore = game.Get<PointManager>().CoinOwned.Value;
            // Plays at most four turns and stops as soon as a coin is counted.
            for (int i = 0; i < 4 && game.Battle().coinCounter.Value == 0; i++) game.PlayTurns(1);
            Assert.True(game.Battle().coinCounter.Value > 0);
            Assert.Equal(coinsBefore + game.Battle().coinCounter.Value, game.Get<PointManager>().CoinOwned.Value);
        }

        [Fact]
        public void WithTheCoinDoublerEachCoinCountsTwice()
        {
            // The save data buys the coindoubler item and sets level 3 before boot.
            using var game = Play.StartBattle(() => { SaveData.SetList("purchasedShopItem", new List<string> { "coindoubler" }); SaveData.SetInt("playerLevel", 3); });
            int coinsBefore = game.Get<PointManager>().CoinOwned.Value;
            for (int i = 0; i < 4 && game.Battle().coinCounter.Value == 0; i++) game.PlayTurns(1);
            // One coin taken with the doubler counts as two, both in the battle and in the owned
            // total.
            Assert.Equal(2, game.Battle().coinCounter.Value);
            Assert.Equal(coinsBefore + 2, game.Get<PointManager>().CoinOwned.Value);
            // 結果の広告（レベル 3: コインで課題がそろわず、結果が出る）: 倍にしたコインがもう一度入る
            for (int f = 0; f < 3600 && !game.Shown("gameOver") && !game.Shown("Result"); f++) Engine.Step();
            game.Do("click gameoverEndButton\nwait 3");
            // Both values are read once the result is up, so after the ad the total should be
            // owned plus twice gotCoinNum.
            int owned = game.Get<PointManager>().CoinOwned.Value, got = game.Find<ResultController>().Field<int>("gotCoinNum");
            game.Do("click coinsButton\nwait 4");
            Assert.Equal(owned + 2 * got, game.Get<PointManager>().CoinOwned.Value);
        }
    }
}
