/*
 * Exercises photo mode, entered either by tapping an owned animal or with the camera button. It
 * takes a screenshot and hands text, link and image to the share connector, and the test reads
 * that last call back from the connector's static fields.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class PhotoTests
    {
        [Fact]
        public void TappingAnAnimalZoomsTheShutterSavesAScreenshotAndShareSendsIt()
        {
            // Seeding Dog as owned and shown puts it in the scene so that it can be tapped.
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetClass("Dog", new ListItemData { ownedNum = 1, showedNum = 1 }); });
            game.Do("wait 3\nclick Dog\nwait 1");
            Assert.True(game.Shown("PhotoShot"));
            // Photo mode is expected to switch the camera from orthographic to perspective.
            Assert.False(game.Get<Camera>().orthographic);
            game.Do("click shotButton\nwait 1");
            string shot = Path.Combine(game.DataPath, "screenshot.png");
            Assert.True(File.Exists(shot));
            Assert.True(game.Shown("PhotoScreenshot"));
            game.Do("click PhotoScreenshot/shareButton\nwait 1.5");
            Assert.Equal(("#PARADE", "app.example/download", shot), (SocialConnector.SocialConnector.LastText, SocialConnector.SocialConnector.LastUrl, SocialConnector.SocialConnector.LastImagePath));
        }

        [Fact]
        public void TheCameraButtonZoomsOnThePlayer()
        {
            using var game = new Game(Game.TutorialDone);
            game.Do("wait 2.5\nclick cameraButton\nwait 1");
            Assert.True(game.Shown("PhotoShot"));
            // Assert.Same checks identity, so the HUD's target must be the very same object as the
            // current player.
            Assert.Same(game.Find<PlayersManager>().GetPlayer(), game.Find<HUDController>().targetGO);
        }
    }
}
