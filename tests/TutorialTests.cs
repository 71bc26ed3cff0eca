using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class TutorialTests
    {
        [Fact]
        public void TutorialRunsToTheEnd()
        {
            using var game = new Game();
            game.Wait(3);
            game.Do("swipe right\nwait 1\nswipe right\nwait 2\nclick playTutorialButton\nwait 4\ntap\nwait 0.5\ntap\nwait 0.5\ntap");
            for (int turn = 0; turn < 6 && SaveData.GetInt("isTutorialDone", 0) == 0; turn++)
            {
                game.Wait(1);
                var shown = game.Do("show");
                System.Console.WriteLine(shown);
                for (int i = 0; i < 3 && game.Find<TutorialController>().isTextState; i++) { game.Do("tap"); game.Wait(0.5f); }
                game.RepeatPattern();
                game.Wait(2.5f);
                for (int i = 0; i < 3 && game.Find<TutorialController>().isTextState; i++) { game.Do("tap"); game.Wait(0.5f); }
            }
            game.Wait(3);
            System.Console.WriteLine(game.Do("show"));
            System.Console.WriteLine(string.Join("\n", game.Events.Where(e => !e.StartsWith("haptic") && !e.StartsWith("sound"))));
            Assert.Equal(1, SaveData.GetInt("isTutorialDone", 0));
        }
    }
}
