/*
 * Wins a battle turn by replaying the shown pattern. It then checks the new-member snackbar and
 * sharing from the new-face popup, including the image it saves.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class ShareTests
    {
        [Fact]
        public void ANewMemberIsAnnouncedAndSharedFromTheNewFacePopup()
        {
            using var game = Play.StartBattle();
            game.RepeatPattern();
            game.Wait(0.5f);
            // The member's localized name is looked up from the battle's enemy id, so the expected
            // text matches whichever entry is used.
            string name = LocalizationManager.instance.GetLocalizedValue(game.Get<ResourceManager>().GetNameMemberDictionary()[game.Battle().enemyId]);
            Assert.Equal(name + " joined the parade!", game.Find<PopupController>().snackbarText.text);
            game.Do("wait 2.5\nclick shotButton\nwait 1\nclick successPopup/shareButton\nwait 1.5");
            string image = Path.Combine(game.DataPath, "newface.png");
            Assert.True(File.Exists(image));
            // The share text capitalizes the first letter while the snackbar keeps the name as it
            // is, so a name "cat" would be shared as "Cat joined the parade! #PARADE".
            string expected = char.ToUpper(name[0]) + name.Substring(1) + " joined the parade! #PARADE";
            Assert.Equal((expected, "app.example/share", image), (SocialConnector.SocialConnector.LastText, SocialConnector.SocialConnector.LastUrl, SocialConnector.SocialConnector.LastImagePath));
        }
    }
}
