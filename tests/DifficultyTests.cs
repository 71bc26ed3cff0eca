/*
 * Picks Hard and then Easy from the home screen, checking that each choice is saved as an integer,
 * labelled and closes the panel. It then starts a battle on Easy, where every marker is a tap and
 * RepeatPattern answers with taps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class DifficultyTests
    {
        [Fact]
        public void EachLevelCanBeChosenAndSavedAndEasyTakesTaps()
        {
            using var game = new Game(Game.TutorialDone);
            game.Wait(2.5f);
            // Hard comes first so that the last saved choice, Easy, is the one the battle uses.
            foreach (var (button, level, label) in new[] { ("hardButton", 2, "Hard"), ("easyButton", 0, "Easy") })
            {
                game.Do("click difficultyButton\nwait 0.5");
                Assert.True(game.Shown("difficulty"));
                game.Do("click " + button + "\nwait 0.5");
                Assert.Equal(level, SaveData.GetInt("difficulty"));
                Assert.Equal(label, game.Find<ScreenController>().difficultyText.text);
                Assert.False(game.Shown("difficulty"));
            }
            game.Do("click startButton");
            var checker = game.Get<BeatChecker>();
            for (int f = 0; f < 1200 && checker.enemyBeats.Count < 1; f++) Engine.Step();
            Assert.All(game.Find<MarkerController>().GetComponentsInChildren<MoleController>(), m => Assert.Equal("MarkerTap(Clone)", m.name));
            Assert.Equal(4, game.Battle().score.Length);
            game.RepeatPattern();
            Assert.Equal(1, game.Battle().pointCounter.Value);
        }
    }
}
