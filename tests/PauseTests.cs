/*
 * Drives the in-battle pause menu and app suspension through scripted input, then checks battle
 * state, saved timestamps and which screens are visible. Each test starts its own game in a using
 * block, so disposing it ends that game before the next test. Each Do script is a list of
 * newline-separated commands run in order, and its waits let animations finish before the
 * assertions run.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class PauseTests
    {
        [Fact]
        public void PauseResumeRetryAndHomeEachWork()
        {
            using var game = Play.StartBattle();
            game.PlayTurns(1);
            game.Do("wait 1\nclick pauseButton\nwait 0.5");
            Assert.Equal(BattleState.Pause, game.Battle().battleState.Value);
            Assert.True(game.Shown("pause"));
            Assert.True(game.Shown("Challenge"));
            game.Do("click continueButton\nwait 0.5");
            Assert.False(game.Shown("pause"));
            game.PlayTurns(1);
            // Two turns have been played so far, one before the first pause and one after
            // resuming, so the counter reads 2.
            Assert.Equal(2, game.Battle().pointCounter.Value);
            game.Do("wait 1\nclick pauseButton\nwait 0.5\nclick pause/retryButton\nwait 0.5");
            // Retry from the pause menu restarts the battle and puts the counter back to 0, so the
            // next played turn brings it to 1.
            Assert.Equal(0, game.Battle().pointCounter.Value);
            game.PlayTurns(1);
            Assert.Equal(1, game.Battle().pointCounter.Value);
            game.Do("wait 1\nclick pauseButton\nwait 0.5\nclick pause/homeButton\nwait 1");
            Assert.Equal(GameState.Idle, game.Get<GameManager>().gameState.Value);
            Assert.Equal(BattleState.None, game.Battle().battleState.Value);
            Assert.True(game.Shown("homeUI"));
        }

        [Fact]
        public void TheAppGoingToBackgroundPausesTheBattle()
        {
            using var game = Play.StartBattle();
            // The pause command stands in for the app going to background, and the test expects it
            // both to pause the battle and to store the pause time.
            game.Do("wait 3\npause");
            Assert.Equal(BattleState.Pause, game.Battle().battleState.Value);
            Assert.False(string.IsNullOrEmpty(SaveData.GetString("lastPauseTime")));
            game.Do("resume\nwait 1");
            // Resuming the app does not restart play, because the pause menu stays on screen.
            Assert.True(game.Shown("pause"));
        }

        [Fact]
        public void ComingBackAfterTenMinutesReturnsHome()
        {
            using var game = new Game(Game.TutorialDone);
            game.Do("wait 2.5\nclick profileButton\nwait 1");
            Assert.True(game.Shown("Profile"));
            game.Do("pause");
            // The invariant culture keeps the stored timestamp independent of the machine's
            // locale, and going back eleven minutes puts the gap past ten minutes.
            SaveData.SetString("lastPauseTime", (DateTime.Now - TimeSpan.FromMinutes(11)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            SaveData.SetString("lastChangeStageTime", (DateTime.Now - TimeSpan.FromHours(4)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            game.Do("resume\nwait 1");
            Assert.False(game.Shown("Profile"));
            Assert.True(game.Shown("homeUI"));
            // The stage-change time is also pushed four hours back before resuming, and the home
            // screen is expected to show the Kitchen stage title.
            Assert.Equal("Kitchen", game.Find<StageInfoController>().stageTitle.text);
        }
    }
}
