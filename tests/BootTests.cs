using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Parade.Tests
{
    public class BootTests
    {
        [Fact]
        public void FreshInstallLoadsTextsAndReachesCharacterChoiceWithTheBeatRunning()
        {
            using var game = new Game();
            game.Wait(3);
            Assert.Equal("localizeEn", SaveData.GetString("localizeLang"));
            Assert.Equal("Normal", game.Find<ScreenController>().difficultyText.text);
            Assert.Contains("shown: chooseCharacterLabel", game.Do("show"));
            var beat = game.Get<GameManager>().BeatCounter.Value;
            game.Wait(GameManager.TimePer16Beat * 4);
            Assert.Equal(beat + 4, game.Get<GameManager>().BeatCounter.Value);
        }
    }
}
