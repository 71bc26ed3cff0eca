/*
 * Home tests boot with tutorial-done data and check the home screen: saved members and buildings
 * shown with their instrument sounds, and the home UI that hides after idle time, returns on a tap
 * and gives way to the back key.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class HomeTests
    {
        [Fact]
        public void ParadeAndStreetShowTheSavedMembersAndBuildingsWithTheirInstruments()
        {
            using var game = new Game(() =>
            {
                Game.TutorialDone();
                // Two dogs owned and both shown, so two Dog animals are expected on parade.
                SaveData.SetClass("Dog", new ListItemData { ownedNum = 2, showedNum = 2 });
                SaveData.SetClass("Office", new ListItemData { cost = 300, isUnlockBuilding = true, isShowingBuilding = true });
            });
            game.Wait(6);
            var members = game.Find<MemberController>().GetComponentsInChildren<AnimalController>();
            Assert.Equal(new[] { "Dog", "Dog" }, members.Select(a => a.id));
            Assert.Contains("Office", game.Find<BuildingController>().GetComponentsInChildren<BuildingData>().Select(b => b.id));
            // The Office's instrument is expected at volume 0.6, while no Clavinet sound plays.
            Assert.Contains("sound: APiano11 (vol 0.6)", game.Events);
            Assert.DoesNotContain(game.Events, e => e.StartsWith("sound: Clavinet"));
        }

        [Fact]
        public void HomeUIHidesAfterFiveSecondsReturnsOnATapAndTheBackKeyClosesPanelsThenQuits()
        {
            using var game = new Game(Game.TutorialDone);
            game.Wait(2.5f);
            Assert.True(game.Shown("homeUI"));
            // On the home screen the pause button is hidden, so the click only prints that.
            Assert.Equal("(pauseButton is not shown)\n", game.Do("click pauseButton"));
            game.Wait(5);
            Assert.False(game.Shown("homeUI"));
            game.Do("tap\nwait 0.5");
            Assert.True(game.Shown("homeUI"));
            game.Do("click buttonSetting\nwait 1");
            Assert.True(game.Shown("Setting"));
            game.Do("back\nwait 1");
            Assert.False(game.Shown("Setting"));
            Assert.True(game.Shown("homeUI"));
            Assert.False(Engine.QuitRequested);
            // With no panel open, the back key asks the engine to quit.
            game.Do("back");
            Assert.True(Engine.QuitRequested);
        }
    }
}
