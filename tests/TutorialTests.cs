/*
 * Walks through the first-run tutorial from a fresh save, starting with choosing a character by
 * swiping. It then taps through the messages, watches the guide, fails a turn and completes the
 * rest. StartTutorial returns the game undisposed for the caller's using block. ReadMessages adds
 * every message shown to one list kept across the whole run, so later assertions can check
 * particular messages and the last one.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class TutorialTests
    {
        static Game StartTutorial()
        {
            var game = new Game();
            // No TutorialDone setup is passed, so the game opens on character choice.
            game.Do("wait 3\nswipe right\nwait 1\nswipe right\nwait 2\nclick playTutorialButton\nwait 3");
            return game;
        }

        /// 文章をタップで進め、見えた文を集める
        static void ReadMessages(Game game, List<string> read)
        {
            var tutorial = game.Find<TutorialController>();
            // The loop stops after five taps even if the text state never ends, so a stuck
            // tutorial fails an assertion instead of hanging.
            for (int i = 0; i < 5 && tutorial.isTextState; i++)
            {
                read.Add(tutorial.tutorialText.text);
                game.Do("tap\nwait 0.5");
            }
        }

        [Fact]
        public void TutorialTeachesTheMovesRepeatsAFailedTurnAndEndsOnTheHomeScreen()
        {
            using var game = StartTutorial();
            var read = new List<string>();
            ReadMessages(game, read);
            Assert.Equal(new[] { "Welcome to PARADE!", "Animals play a beat. Play it back and they join your parade.", "First, watch the guide." }, read);
            Assert.True(game.Shown("finger"));
            // Nine seconds let the guide finish, and its demonstration counts as a success.
            game.Wait(9);
            Assert.True(game.Battle().isSuccessTutorialTask);
            game.Wait(1.5f);
            ReadMessages(game, read);
            // No input is given this time, so the turn fails and turnNum stays at 1, meaning the
            // turn is repeated.
            game.Wait(9);
            Assert.False(game.Battle().isSuccessTutorialTask);
            Assert.Equal(1, game.Battle().turnNum);
            // Turns go on until the tutorial flag is saved, up to five of them.
            for (int turn = 0; turn < 5 && SaveData.GetInt("isTutorialDone", 0) == 0; turn++)
            {
                game.RepeatPattern();
                game.Wait(2.5f);
                ReadMessages(game, read);
            }
            Assert.Contains("Swipe the way the arrow points.", read);
            Assert.Contains("Coins! Swipe any way to get them.", read);
            Assert.Equal("Play it right and make your parade big!", read.Last());
            game.Wait(2);
            Assert.Equal(1, SaveData.GetInt("isTutorialDone", 0));
            Assert.Equal(GameState.Idle, game.Get<GameManager>().gameState.Value);
            Assert.True(game.Shown("homeUI"));
        }

        [Fact]
        public void SkipEndsTheTutorial()
        {
            using var game = StartTutorial();
            game.Do("click skipButton\nwait 2");
            Assert.Equal(1, SaveData.GetInt("isTutorialDone", 0));
            // Skip leaves the tutorial object in place but inactive.
            Assert.False(game.Find<TutorialController>().gameObject.activeSelf);
            Assert.Equal(GameState.Idle, game.Get<GameManager>().gameState.Value);
            Assert.True(game.Shown("homeUI"));
        }
    }
}
