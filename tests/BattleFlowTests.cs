/*
 * Drives whole play sessions through Play.StartBattle or new Game and checks battle states,
 * SaveData values, shown objects and recorded Events. Each session advances by Engine.Step frames,
 * Wait calls or Do scripts of click, wait and back lines. Frame loops stop at a fixed bound so a
 * flow that never reaches its state fails its assertion instead of hanging. LoseTheGame is shared
 * by the game-over, continue, result and retry tests, and each of those reads battle values before
 * or after it in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class BattleFlowTests
    {
        /// 一度まちがえ、次のターンを見送ってゲームオーバーへ（続きの選択が出る乱数）
        static void LoseTheGame(Game game)
        {
            var checker = game.Get<BeatChecker>();
            // Steps for at most 1200 frames until the enemy has laid down at least one beat, since
            // there is nothing to answer before that.
            for (int f = 0; f < 1200 && checker.enemyBeats.Count == 0; f++) Engine.Step();
            // Takes the beat with the smallest key and answers it with a different value, so the
            // answer is always wrong: an enemy 2 is answered with 8, and an enemy 4 or 8 is
            // answered with 2.
            var first = checker.enemyBeats.OrderBy(kv => kv.Key).First();
            game.ActOnBeat(first.Key, first.Value == 2 ? 8 : 2);
            game.Wait(1.5f);
            // The player then does nothing while up to 1800 frames pass until the next enemy beats
            // appear, which is the skipped turn.
            for (int f = 0; f < 1800 && checker.enemyBeats.Count == 0; f++) Engine.Step();
            // Reseeds Unity's Random right before the game over is reached, so the random draws
            // from here on repeat from run to run.
            Random.InitState(1);
            for (int f = 0; f < 1200 && game.Battle().battleState.Value != BattleState.GameOver; f++) Engine.Step();
        }

        [Fact]
        public void AFirstTimeAnimalIsPhotographedAndJoinsTheParade()
        {
            using var game = Play.StartBattle();
            game.RepeatPattern();
            game.Wait(0.5f);
            // The enemy id is read before the popup because it is needed afterwards to find the
            // animal among the parade members.
            string id = game.Battle().enemyId;
            Assert.Equal(BattleState.ShowingPopup, game.Battle().battleState.Value);
            game.Wait(2);
            Assert.True(game.Shown("TakePicture"));
            game.Do("click shotButton\nwait 1");
            Assert.True(game.Shown("successPopup"));
            Assert.NotNull(game.Find<PopupController>().photoSuccess.faceImage.sprite);
            game.Do("click continueButtonSuccess\nwait 2.5");
            Assert.Contains(game.Find<MemberController>().GetComponentsInChildren<AnimalController>(), a => a.id == id && !a.isEnemy);
            var saved = SaveData.GetClass(id, new ListItemData());
            // A first catch is saved as owned 1, shown 1, no extra catches and a threshold of 20.
            Assert.Equal((1, 1, 0, 20), (saved.ownedNum, saved.showedNum, saved.exNum, saved.exThreshold));

            // 家に戻ると、レベルのタブにもその名前で並ぶ
            game.Do("wait 1\nclick pauseButton\nwait 0.5\nclick pause/homeButton\nwait 1\nclick memberButton\nwait 2.5\nclick tab1\nwait 0.5");
            // The displayed name is found in two steps: the id maps to a localization key, and
            // that key maps to the text shown in the level tab.
            string name = LocalizationManager.instance.GetLocalizedValue(game.Get<ResourceManager>().GetNameMemberDictionary()[id]);
            Assert.Contains(game.Find<MemberLevelController>().GetComponentsInChildren<ListItemMemberLevelController>(), row => row.id == id && row.listName.text == name);
        }

        [Fact]
        public void APhotoTakenAfterTurningFromLandscapeToPortraitFitsItsTexture()
        {
            (Screen.width, Screen.height) = (1334, 750);
            try
            {
                using var game = Play.StartBattle();
                (Screen.width, Screen.height) = (750, 1334);
                game.RepeatPattern();
                game.Do("wait 2.5\nclick shotButton\nwait 1");
                var photo = game.Find<PopupController>().photoSuccess.faceImage.sprite;
                Assert.Equal((750f, 750f), (photo.rect.width, photo.rect.height));
                Assert.Equal(750, photo.texture.width);
            }
            finally { (Screen.width, Screen.height) = (750, 1334); }
        }

        [Fact]
        public void RepeatCatchesOfAnOwnedAnimalCountTowardsOwningAnother()
        {
            var ids = new[] { "Penguin", "Dog", "Cat" };
            using var game = Play.StartBattle(() =>
            {
                // Seeding these ids as owned with a threshold of 2 turns the catch into a repeat
                // catch, and a second catch then reaches the threshold.
                foreach (var id in ids) SaveData.SetClass(id, new ListItemData { ownedNum = 1, showedNum = 1, exNum = 0, exThreshold = 2 });
            });
            game.Wait(3);
            string caught = game.Battle().enemyId;
            game.RepeatPattern();
            game.Wait(0.5f);
            // A repeat catch shows no popup and only raises the extra count to 1.
            Assert.NotEqual(BattleState.ShowingPopup, game.Battle().battleState.Value);
            Assert.Equal(1, SaveData.GetClass(caught, new ListItemData()).exNum);
            // Plays up to 12 turns until the caught animal is owned twice.
            for (int i = 0; i < 12 && SaveData.GetClass(caught, new ListItemData()).ownedNum < 2; i++) game.PlayTurns(1);
            var saved = SaveData.GetClass(caught, new ListItemData());
            // Sums ownedNum over every member id after the second copy has been counted.
            int owned = game.Get<ResourceManager>().GetIdMembers().Sum(id => SaveData.GetClass(id, new ListItemData()).ownedNum);
            // The extra count resets to 0, and the new threshold is 20 + 2 + owned - 1: with 4
            // owned animals in total it is 25.
            Assert.Equal((2, 2, 0, 20 + 2 + owned - 1), (saved.ownedNum, saved.showedNum, saved.exNum, saved.exThreshold));
        }

        [Fact]
        public void TheSeventhTurnBringsABossWhoseDefeatStartsTheBonusRun()
        {
            using var game = Play.StartBattle();
            // Plays up to 8 turns until a boss appears; turnNum counts from 0, so the boss arrives
            // at turnNum 6.
            for (int i = 0; i < 8 && !game.Battle().isBoss; i++) game.PlayTurns(1);
            Assert.Equal(7, game.Battle().turnNum + 1);
            Assert.True(game.Shown("bossHP"));
            for (int i = 0; i < 4 && game.Battle().battleState.Value != BattleState.BossCleared; i++) game.PlayTurns(1);
            // After the boss is cleared, up to 600 frames may pass before the bonus run begins.
            for (int f = 0; f < 600 && game.Battle().battleState.Value != BattleState.Bonus; f++) Engine.Step();
            game.Wait(1);
            Assert.Equal(BattleState.Bonus, game.Battle().battleState.Value);
            Assert.True(game.Get<BeatChecker>().coinBeats.Count >= 30);
            // Once the bonus ends, the next regular turn must be under way and no boss is left.
            for (int f = 0; f < 1200 && game.Battle().battleState.Value == BattleState.Bonus; f++) Engine.Step();
            Assert.False(game.Battle().isBoss);
            Assert.Contains(game.Battle().battleState.Value, new[] { BattleState.Prepared, BattleState.StandBy, BattleState.EnemyPlaying });
        }

        [Fact]
        public void TheBonusCameraTurnsInThreePhasesAndEndsWhereItStarted()
        {
            using var game = new Game(Game.TutorialDone);
            game.Wait(3);
            // Walk speed is set to 0 so the player stays still and only the camera's own motion
            // changes the measured angle.
            GameManager.WalkSpeed.Value = 0;
            var cam = game.Get<CameraController>();
            // Yaw is the angle of the camera's offset from the point on the z axis at the player's
            // depth, measured around the vertical axis as atan2(x, z) in radians.
            double Yaw() { var d = cam.transform.position - cam.playersManager.GetPlayer().transform.position.z * Vector3.forward; return System.Math.Atan2(d.x, d.z); }
            foreach (var move in new[] { "LookParadeAndZoomOut", "RotateMoonsaltAroundPlayer" })
            {
                double start = Yaw();
                // Calls each private camera move by reflection with 24f; renaming a move makes
                // GetMethod return null and the test fail.
                cam.GetType().GetMethod(move, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(cam, new object[] { 24f });
                game.Wait(4);
                // After each move the angle must be back to its start to 3 decimal places.
                Assert.Equal(start, Yaw(), 3);
            }
        }

        [Fact]
        public void TrickPointsFromFreeMovesAddUpAndClearATrickChallenge()
        {
            // Player level 5 is saved before the battle so that the trick challenge is in play.
            using var game = Play.StartBattle(() => SaveData.SetInt("playerLevel", 5));
            for (int i = 0; i < 10 && game.Battle().trickPoint < 30; i++) game.PlayTurns(1);
            Assert.True(game.Battle().trickPoint >= 30);
            // Reaching 30 trick points must mark the first challenge as cleared in the save and
            // show its icon.
            Assert.True(SaveData.GetList("clearedTasks", new List<bool>())[0]);
            Assert.True(game.Find<ChallengeController>().clearedIcons[0].GetComponent<UnityEngine.UI.Canvas>().enabled);
        }

        [Fact]
        public void RingoPlayedInBothHalvesOfThirtyTwoStepsIsATrick()
        {
            // One 16-step half is repeated to make the 32 steps that CheckAdlib receives.
            var half = new[] { 2, 0, 2, 0, 4, 6, 8, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
            Assert.Contains(AdlibChecker.Trick.Ringo, new AdlibChecker().CheckAdlib(half.Concat(half).ToArray()));
        }

        [Fact]
        public void TheContinueButtonPlaysAnAdAndTheBattleCarriesOn()
        {
            using var game = Play.StartBattle();
            LoseTheGame(game);
            Assert.True(game.Shown("gameOver"));
            // The 4.5 second wait covers the rewarded video until its finished event is recorded.
            game.Do("click gameoverContinueButton\nwait 4.5");
            Assert.Contains("ad: finished rewardedVideo", game.Events);
            Assert.False(game.Shown("gameOver"));
            Assert.True(game.Battle().isRetryGame);
            Assert.Contains(game.Battle().battleState.Value, new[] { BattleState.Prepared, BattleState.EnemyPlaying });
        }

        [Fact]
        public void FiveSecondsWithNoChoiceLeadToTheResult()
        {
            using var game = Play.StartBattle();
            LoseTheGame(game);
            // No result at 4.5 seconds but a result at 6 seconds, so the choice times out between
            // the two.
            game.Wait(4.5f);
            Assert.False(game.Shown("Result"));
            game.Wait(1.5f);
            Assert.False(game.Shown("gameOver"));
            Assert.True(game.Shown("Result"));
            Assert.Equal(BattleState.Result, game.Battle().battleState.Value);
            // This path must submit no score to any leaderboard.
            Assert.Empty(PlayGamesPlatform.Leaderboards);
        }

        [Fact]
        public void TheResultCreditsCoinsSavesTheTopScoreSendsTheLeaderboardAndItsButtonsWork()
        {
            // レベル 3: コインで課題がそろわない
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetInt("playerLevel", 3); });
            // Passes through the settings screen and its GPS button before the battle starts.
            game.Do("wait 2.5\nclick buttonSetting\nwait 1\nclick buttonGPS\nwait 1\nback\nwait 1\nclick startButton");
            // Plays up to 4 turns until at least one coin has been picked up.
            for (int i = 0; i < 4 && game.Battle().coinCounter.Value == 0; i++) game.PlayTurns(1);
            int points = game.Battle().pointCounter.Value, coins = game.Battle().coinCounter.Value;
            Assert.True(coins > 0);
            // Weights the three rate counts by 3, 2 and 1: rates of 2, 1 and 4 give 6 + 2 + 4 =
            // 12.
            int rates = game.Battle().eachRate[0] * 3 + game.Battle().eachRate[1] * 2 + game.Battle().eachRate[2];
            LoseTheGame(game);
            int trick = game.Battle().trickPoint;
            int owned = game.Get<PointManager>().CoinOwned.Value;
            game.Do("click gameoverEndButton\nwait 3");
            var result = game.Find<ResultController>();
            // バトルで取ったコインはもう入っている
            Assert.Equal(owned + trick + rates, game.Get<PointManager>().CoinOwned.Value);
            Assert.Equal(points.ToString(), result.membersNum.text);
            Assert.Equal(trick.ToString(), result.trickNum.text);
            Assert.Equal(points, SaveData.GetInt("topScoreNormal"));
            Assert.Contains((long)points, PlayGamesPlatform.Leaderboards["members_normal"]);

            owned = game.Get<PointManager>().CoinOwned.Value;
            game.Do("click coinsButton\nwait 4");
            // The coins button adds battle coins, trick points and weighted rates once more on top
            // of the earlier total.
            Assert.Equal(owned + coins + trick + rates, game.Get<PointManager>().CoinOwned.Value);
            game.Do("click rankingButton\nwait 0.5");
            Assert.Contains("leaderboard: shown", game.Events);
            game.Do("click foldButton\nwait 1");
            // One click of the fold button folds the panel; the second click in the next step
            // opens it again before the coin shop.
            Assert.Equal("Open", result.foldText.text);
            game.Do("click foldButton\nwait 1\nclick buttonCoinShop\nwait 1");
            Assert.True(game.Shown("CoinShop"));
            game.Do("click CoinShop/closeButton\nwait 1\nclick resultButtons/homeButton\nwait 1");
            Assert.Equal(GameState.Idle, game.Get<GameManager>().gameState.Value);
            Assert.True(game.Shown("homeUI"));
        }

        [Fact]
        public void RetryFromTheResultStartsANewBattle()
        {
            using var game = Play.StartBattle();
            game.PlayTurns(1);
            LoseTheGame(game);
            game.Do("click gameoverEndButton\nwait 2\nclick resultButtons/retryButton\nwait 1");
            Assert.False(game.Shown("Result"));
            // A retry resets the points to 0, and the first repeated pattern then returns 2 and
            // raises the points to 1.
            Assert.Equal(0, game.Battle().pointCounter.Value);
            Assert.Equal(GameState.Battle, game.Get<GameManager>().gameState.Value);
            Assert.Equal(2, game.RepeatPattern());
            Assert.Equal(1, game.Battle().pointCounter.Value);
        }
    }
}
