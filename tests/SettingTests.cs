/*
 * Covers the settings panel: volume sliders that are saved and pushed to the audio mixer, and
 * buttons that open outside URLs. It also covers language switching, tutorial replay, cloud-save
 * sign-in with its conflict popup, and debug-only tools. OpenSettings builds a game past the
 * tutorial, runs an optional prepare action on the fresh save data and opens the panel. It returns
 * the game undisposed, so each caller owns it in a using block. Sign-in state is kept in
 * PlayerPrefs while progress lives in SaveData, so the tests check both stores.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class SettingTests
    {
        static Game OpenSettings(System.Action prepare = null)
        {
            // The prepare action runs inside the setup action together with TutorialDone, so its
            // values are in place before the scene starts.
            var game = new Game(() => { Game.TutorialDone(); prepare?.Invoke(); });
            game.Do("wait 2.5\nclick buttonSetting\nwait 1");
            return game;
        }

        [Fact]
        public void VolumesAreSavedAndAppliedAndTheLinksInfoAndReviewRespond()
        {
            using var game = OpenSettings();
            // The number after a slider name is the value the slider is set to.
            game.Do("click sliderFX 0.5\nclick sliderBGM 0.25");
            Assert.Equal((0.5f, 0.25f), (SaveData.GetFloat("volumeSE"), SaveData.GetFloat("volumeBGM")));
            var mixer = game.Get<GameManager>().audioMixer;
            // The expected mixer values follow from the sliders, with 0.5 giving -30 and 0.25
            // giving -45.
            Assert.Equal((-30f, -45f), (mixer.values["SE"], mixer.values["BGM"]));
            game.Do("click buttonTwitter\nclick buttonMailer\nclick buttonReview\nclick buttonAppinfo\nwait 1");
            // Events keep their click order, so indexes 0 to 2 match the Twitter, mail and review
            // buttons, while the app-info button shows a panel instead of opening a URL.
            var urls = game.Events.Where(e => e.StartsWith("OpenURL: ")).ToList();
            Assert.Equal("OpenURL: https://twitter.com/ExampleGameStudio", urls[0]);
            Assert.StartsWith("OpenURL: mailto:info@mail.example?subject=PARADE%21", urls[1]);
            // The review link is built from the running app's identifier rather than from a fixed
            // id.
            Assert.Equal("OpenURL: market://details?id=" + Application.identifier, urls[2]);
            Assert.True(game.Shown("AppInfo"));
        }

        [Fact]
        public void TheLanguageSwitchReloadsTheGameInThatLanguage()
        {
            using var game = OpenSettings();
            var screen = game.Find<ScreenController>();
            // Dropdown index 2 is expected to select French, and the long wait covers the reload.
            game.Do("click localizeDropdown 2\nwait 4");
            Assert.Equal("localizeFr", SaveData.GetString("localizeLang"));
            // A new ScreenController instance shows that the scene was rebuilt rather than only
            // relabelled.
            Assert.NotSame(screen, game.Find<ScreenController>());
            Assert.Equal("chat", LocalizationManager.instance.GetLocalizedValue("M_CAT"));
            Assert.Equal("Amène : Chat", game.Find<ListItemLandscapeBoxController>().animalText.text);
        }

        [Fact]
        public void ReplayTutorialStartsTheFirstRunAgain()
        {
            using var game = OpenSettings();
            game.Do("click buttonTutorial\nwait 5");
            // Replay sets the tutorial flag back to 0 and returns to character choice.
            Assert.Equal(0, SaveData.GetInt("isTutorialDone"));
            Assert.True(game.Shown("chooseCharacterLabel"));
        }

        [Fact]
        public void SigningInSavesToTheCloudAndProgressSurvivesTheNextStart()
        {
            // 4321 coins are saved before start so that this value goes into the cloud copy and
            // can be told apart later.
            using (var game = OpenSettings(() => SaveData.SetInt("coinOwned", 4321)))
            {
                // The label is fetched once, and its text is read after each click to follow the
                // sign-in state.
                var button = game.Find<SettingController>().buttonGPS.GetComponentInChildren<UnityEngine.UI.Text>();
                string cloud = Path.Combine(game.DataPath, "cloud-parade.sav");
                game.Do("click buttonGPS\nwait 1");
                Assert.Equal(1, PlayerPrefs.GetInt("saveInGooglePlay"));
                Assert.Equal("Sign out", button.text);
                Assert.True(File.Exists(cloud));
                game.Do("click buttonGPS\nwait 0.5");
                Assert.Equal(0, PlayerPrefs.GetInt("saveInGooglePlay"));
                Assert.Equal("Sign in", button.text);

                // クラウドにデータがある: 選ぶまではサインインしていないまま。閉じれば、ボタンはまたサインイン
                game.Do("click buttonGPS\nwait 1");
                Assert.True(game.Shown("ForceLoginPopup"));
                Assert.Equal(0, PlayerPrefs.GetInt("saveInGooglePlay"));
                // Closing the popup cancels sign-in, and a second click brings the popup back
                // because cloud data still exists.
                game.Do("click buttonClose\nwait 0.5\nclick buttonGPS\nwait 1");
                Assert.True(game.Shown("ForceLoginPopup"));
                // Local coins are changed to 10, so reading 4321 afterwards proves the cloud copy
                // was loaded.
                game.Get<PointManager>().CoinOwned.Value = 10;
                game.Do("click buttonUseCloudData\nwait 4");
                Assert.Equal(4321, game.Get<PointManager>().CoinOwned.Value);
                Assert.Equal(1, PlayerPrefs.GetInt("saveInGooglePlay"));

                // 次の起動: サインインしたままの進み具合が残り、クラウドにも預けられる
                game.Get<PointManager>().CoinOwned.Value = 5000;
                // Quit is sent before copying so that the save is written out first, and the next
                // game then starts from a copy of this game's data folder.
                Engine.SendApplicationQuit();
                using var next = new Game(copyFrom: game.DataPath);
                next.Wait(2.5f);
                Assert.Equal(5000, next.Get<PointManager>().CoinOwned.Value);
                // The cloud file must hold exactly the same text as the local save file.
                Assert.Equal(File.ReadAllText(Path.Combine(next.DataPath, "savedata.json")), File.ReadAllText(Path.Combine(next.DataPath, "cloud-parade.sav")));
            }
        }

        [Fact]
        public void ADebugBuildAddsCoinsSetsTheLevelUnlocksEverythingAndResets()
        {
            // isDebugBuild is static, so the finally block restores it for later tests even when
            // an assertion fails.
            Debug.isDebugBuild = true;
            try
            {
                using var game = OpenSettings();
                game.Do("click buttonCoin\nclick sliderLevel 0.5\nwait 0.5");
                Assert.Equal(101000, game.Get<PointManager>().CoinOwned.Value);
                // The level slider set to 0.5 is expected to give level 15.
                Assert.Equal(15, SaveData.GetInt("playerLevel"));
                game.Do("click buttonFull\nwait 5");
                Assert.Equal(30, SaveData.GetInt("playerLevel"));
                Assert.Equal(2, SaveData.GetClass("Giraffe", new ListItemData()).ownedNum);
                Assert.True(SaveData.GetClass("Windmill", new ListItemData()).isShowingBuilding);
                // Both paid characters are recorded as purchased, in this order.
                Assert.Equal(new[] { "king", "astronaut" }, SaveData.GetList("purchasedCharacter", new System.Collections.Generic.List<string>()));
                game.Do("click buttonSetting\nwait 1\nclick buttonReset\nwait 5");
                // Reset removes the tutorial key entirely rather than setting it to 0, and the
                // game starts over at character choice.
                Assert.False(SaveData.ContainsKey("isTutorialDone"));
                Assert.True(game.Shown("chooseCharacterLabel"));
            }
            finally
            {
                Debug.isDebugBuild = false;
            }
        }
    }
}
