/*
 * Landscape tests open the landscape menu and check that building and stage actions change both
 * the save data and the street. They cover unlocking, showing and hiding a building with its
 * instrument volume, and changing the stage for coins or after a rewarded ad.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class LandscapeTests
    {
        static string[] Street(Game game) => game.Find<BuildingController>().GetComponentsInChildren<BuildingData>().Select(b => b.id).Distinct().ToArray();
        /// <summary>
        /// Reads the private buildingAS grid; the test takes entry [1, 0] as the Office's source.
        /// </summary>
        static float OfficeVolume(Game game) => game.Get<AudioManager>().Field<AudioSource[,]>("buildingAS")[1, 0].volume;

        [Fact]
        public void UnlockingTakesTheCostAndShowingOrHidingChangesTheStreetAndItsInstrument()
        {
            using var game = new Game(Game.TutorialDone);
            // Item #2 is the Office row, and unlocking it also shows the building.
            game.Do("wait 2.5\nclick landscapeButton\nwait 2.5\nclick LandscapeBoxItem#2/unlockButton\nwait 1");
            Assert.Equal(700, game.Get<PointManager>().CoinOwned.Value);
            var office = SaveData.GetClass("Office", new ListItemData());
            Assert.True(office.isUnlockBuilding && office.isShowingBuilding);
            Assert.Contains("Office", Street(game));
            Assert.Equal(0.6f, OfficeVolume(game));
            game.Do("wait 5\nclick LandscapeBoxItem#2/onButton\nwait 1");
            Assert.False(SaveData.GetClass("Office", new ListItemData()).isShowingBuilding);
            Assert.DoesNotContain("Office", Street(game));
            // Hiding the building silences its source.
            Assert.Equal(0f, OfficeVolume(game));
        }

        [Fact]
        public void TheStageChangesForCoinsOrForAnAd()
        {
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetInt("coinOwned", 1500); });
            // The pay button is pressed twice before the stage changes; 1500 - 1000 leaves 500
            // coins.
            game.Do("wait 2.5\nclick landscapeButton\nwait 2.5\nclick buttonChangeStage\nwait 1\nclick StageSelectItem#2/payCoinButton\nclick StageSelectItem#2/payCoinButton\nwait 1");
            Assert.Equal(1, SaveData.GetInt("stageIndex"));
            Assert.Equal(500, game.Get<PointManager>().CoinOwned.Value);
            Assert.Equal(new[] { "Pans" }, Street(game));
            Assert.False(game.Shown("StageSelect"));
            // The ad path changes the stage only after the rewarded video reports that it
            // finished.
            game.Do("click buttonChangeStage\nwait 1\nclick StageSelectItem#3/watchAdButton\nwait 4");
            Assert.Contains("ad: finished rewardedVideo", game.Events);
            Assert.Equal(2, SaveData.GetInt("stageIndex"));
            Assert.Equal("Park", game.Find<LandscapeBoxController>().stageTitle.text);
        }
    }
}
