/*
 * Member-menu tests boot with two owned dogs, one of them on parade, and use the box, level and
 * rhythm tabs. They cover changing how many dogs parade, buying a level for coins, recording a
 * 32-step rhythm into the dog's save data and saving mute.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class MemberMenuTests
    {
        static Game WithDog() => new Game(() => { Game.TutorialDone(); SaveData.SetClass("Dog", new ListItemData { ownedNum = 2, showedNum = 1, exThreshold = 30 }); });
        static int Dogs(Game game) => game.Find<MemberController>().GetComponentsInChildren<AnimalController>().Count(a => a.id == "Dog");

        [Fact]
        public void BoxTabAddsAndRemovesParadersAndLevelTabLevelsUpForCoins()
        {
            using var game = WithDog();
            game.Do("wait 2.5\nclick memberButton\nwait 2.5");
            // The show output lists each row as name and showed/owned.
            Assert.Contains("MemberBoxItem#4: Dog | 1/2", game.Do("show"));
            game.Do("click MemberBoxItem#4/increaseButton\nwait 1.5");
            Assert.Equal(2, SaveData.GetClass("Dog", new ListItemData()).showedNum);
            Assert.Equal(2, Dogs(game));
            game.Do("click MemberBoxItem#4/decreaseButton\nwait 1.5");
            Assert.Equal(1, SaveData.GetClass("Dog", new ListItemData()).showedNum);
            Assert.Equal(1, Dogs(game));
            game.Do("click tab1\nwait 0.5\nclick upButton\nwait 0.5");
            var dog = SaveData.GetClass("Dog", new ListItemData());
            // One level up moves the dog to level 2, power 101 and cost 200, and leaves 900 coins.
            Assert.Equal((2, 101, 200), (dog.level, dog.power, dog.cost));
            Assert.Equal(900, game.Get<PointManager>().CoinOwned.Value);
        }

        [Fact]
        public void RhythmTabRecordsThirtyTwoStepsOfSwipesAndSavesMute()
        {
            using var game = WithDog();
            game.Do("wait 2.5\nclick memberButton\nwait 2.5\nclick tab2\nwait 0.5\nclick recordButton");
            var row = game.Find<ListItemMemberRhythmController>();
            for (int f = 0; f < 600 && row.buttonText.text != "Recording"; f++) Engine.Step();
            Assert.Equal("Recording", row.buttonText.text);
            var beat = game.Get<GameManager>().BeatCounter;
            // The swipes are sent when the beat counter is at steps 4 and 10 of the 32-step cycle.
            for (int f = 0; f < 600 && beat.Value % 32 != 4; f++) Engine.Step();
            game.Do("swipe up");
            for (int f = 0; f < 600 && beat.Value % 32 != 10; f++) Engine.Step();
            game.Do("swipe down");
            // Recording ends by itself; the loop waits until the label changes back.
            for (int f = 0; f < 600 && row.buttonText.text == "Recording"; f++) Engine.Step();
            var score = SaveData.GetClass("Dog", new ListItemData()).score;
            Assert.Equal(32, score.Length);
            // Only the two swipes are stored, up as 8 and then down as 2, and the other 30 steps
            // stay 0.
            Assert.Equal(new[] { 8, 2 }, score.Where(n => n != 0));
            Assert.Equal("Record", row.buttonText.text);
            game.Do("click muteButtonOff\nwait 0.5");
            Assert.True(SaveData.GetClass("Dog", new ListItemData()).isMuted);
        }
    }
}
