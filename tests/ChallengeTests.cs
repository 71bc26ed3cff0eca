/*
 * Challenge tests check the three tasks of a player level. They cover which texts appear at battle
 * start, how a cleared task is saved in the clearedTasks list and marked on the panel and the
 * profile, and how clearing all three raises the level before the result. One test feeds the
 * ChallengeManager's observers directly to show that a task clears only on its own condition.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Parade.Tests
{
    public class ChallengeTests
    {
        [Fact]
        public void TheLevelsTasksShowAtBattleStartAndAClearedOneIsMarkedAndSaved()
        {
            using var game = Play.StartBattle();
            game.Wait(0.5f);
            var panel = game.Find<ChallengeController>();
            Assert.True(game.Shown("Challenge"));
            // With no playerLevel saved, these three tasks are listed in this order, and index 1
            // is the coin task checked below.
            Assert.Equal(new[] { "Get 3 members in a game", "Get a coin", "Finish the tutorial" }, panel.taskTexts.Select(t => t.text));
            for (int i = 0; i < 5 && game.Battle().coinCounter.Value == 0; i++) game.PlayTurns(1);
            // clearedTasks is saved as a list of flags, one for each task index.
            Assert.True(SaveData.GetList("clearedTasks", new List<bool>())[1]);
            Assert.True(panel.clearedIcons[1].GetComponent<Canvas>().enabled);
        }

        [Fact]
        public void ClearingAllThreeShowsClearAllAndRaisesTheLevel()
        {
            // Tasks 1 and 2 start cleared, so only the first task remains.
            using var game = Play.StartBattle(() => SaveData.SetList("clearedTasks", new List<bool> { false, true, true }));
            // Plays until the point counter reaches 3, which the test expects to clear the first
            // task.
            for (int i = 0; i < 8 && game.Battle().pointCounter.Value < 3; i++) game.PlayTurns(1);
            Assert.True(game.Get<ChallengeManager>().CheckAllCleared());
            // ゲームの終わりに、結果の前に ClearAll
            for (int f = 0; f < 3600 && game.Battle().battleState.Value != BattleState.GameOver; f++) Engine.Step();
            game.Do("click gameoverEndButton\nwait 3.5");
            // The saved level is zero-based: 1 here is shown as Lv.2, and the new level's flags
            // all start again at false.
            Assert.Equal(1, SaveData.GetInt("playerLevel"));
            Assert.True(game.Shown("Challenge"));
            Assert.False(game.Shown("Result"));
            Assert.Equal("Lv.2", game.Find<ChallengeController>().levelText.text);
            Assert.Equal("Get 10 members in a game", game.Find<ChallengeController>().taskTexts[0].text);
            Assert.Equal(new[] { false, false, false }, SaveData.GetList("clearedTasks", new List<bool>()));
            // Closing the Challenge panel lets the Result follow.
            game.Do("click nextButton");
            Assert.False(game.Shown("Challenge"));
            game.Wait(1);
            Assert.True(game.Shown("Result"));
        }

        [Fact]
        public void ATaskIsClearedOnlyByItsOwnCondition()
        {
            // レベル 13: 5 種類の動物は 2 つ目の課題ではない
            using (var game = Play.StartBattle(() => SaveData.SetInt("playerLevel", 13)))
            {
                game.Wait(0.5f);
                var challenges = game.Get<ChallengeManager>();
                // Feeds five member ids straight into the observer without playing.
                foreach (var id in game.Get<ResourceManager>().GetIdMembers().Take(5)) challenges.memberGetObserver.OnNext(id);
                Assert.False(challenges.GetIsCleared()[1]);
            }
            // レベル 21: NiceBase のあと 24 拍のうちの NiceAccent だけ
            using (var game = Play.StartBattle(() => SaveData.SetInt("playerLevel", 21)))
            {
                game.Wait(0.5f);
                var challenges = game.Get<ChallengeManager>();
                // NiceAccent alone does not clear the task; only one that follows a NiceBase
                // counts.
                challenges.trickNameObserver.OnNext(AdlibChecker.Trick.NiceAccent);
                Assert.False(challenges.GetIsCleared()[1]);
                challenges.trickNameObserver.OnNext(AdlibChecker.Trick.NiceBase);
                challenges.trickNameObserver.OnNext(AdlibChecker.Trick.NiceAccent);
                Assert.True(challenges.GetIsCleared()[1]);
            }
        }

        [Fact]
        public void TheProfileListsTheTasksWithClearedOnesStruckThrough()
        {
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetList("clearedTasks", new List<bool> { true, false, false }); });
            game.Do("wait 2.5\nclick profileButton\nwait 1");
            var labels = game.Find<ProfileController>().taskLabels;
            Assert.Equal("Get 3 members in a game", labels[0].text);
            Assert.Equal("ClearedLine(Clone)", labels[0].transform.GetChild(0).name);
            Assert.Equal(0.5f, labels[0].GetComponent<CanvasGroup>().alpha);
            Assert.Equal(0, labels[1].transform.childCount);
            Assert.Equal(1f, labels[1].GetComponent<CanvasGroup>().alpha);
        }
    }
}
