/*
 * Boot tests start a Game with fresh or prepared save data and check what the first seconds apply:
 * the language, stage, audio volumes, localized task texts, the first music and beat counting, and
 * the character choice by swipe.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class BootTests
    {
        [Fact]
        public void FreshInstallLoadsTextsAndReachesCharacterChoiceWithTheMusicRunning()
        {
            using var game = new Game();
            // 読み込み中に裏へ行って戻っても、そのまま進む
            Assert.StartsWith("time 0.50s  (loading)", game.Do("wait 0.5\nshow\npause\nresume\nwait 3.5"));
            // With no language saved, the game stores English.
            Assert.Equal("localizeEn", SaveData.GetString("localizeLang"));
            Assert.Equal("City", game.Find<LandscapeBoxController>().stageTitle.text);
            Assert.True(game.Shown("chooseCharacterLabel"));
            Assert.Contains(game.Events, e => e.StartsWith("sound: baseCITY"));
            // Four TimePer16Beat periods later the beat counter has moved by exactly four.
            var beat = game.Get<GameManager>().BeatCounter.Value;
            game.Wait(GameManager.TimePer16Beat * 4);
            Assert.Equal(beat + 4, game.Get<GameManager>().BeatCounter.Value);
        }

        [Fact]
        public void SavedVolumesAndAnExpiredStageApplyAtBoot()
        {
            using var game = new Game(() =>
            {
                Game.TutorialDone();
                SaveData.SetFloat("volumeSE", 0.5f);
                SaveData.SetFloat("volumeBGM", 0.25f);
                // The invariant culture makes the saved time parse the same way on any machine;
                // four hours back makes the saved stage expire, so boot moves on to stage index 1.
                SaveData.SetString("lastChangeStageTime", (DateTime.Now - TimeSpan.FromHours(4)).ToString(System.Globalization.CultureInfo.InvariantCulture));
            });
            game.Wait(2.5f);
            var mixer = game.Get<GameManager>().audioMixer;
            // The saved linear volumes are expected as these mixer values.
            Assert.Equal(-30f, mixer.values["SE"]);
            Assert.Equal(-45f, mixer.values["BGM"]);
            Assert.Equal(1, SaveData.GetInt("stageIndex"));
            Assert.Equal("Kitchen", game.Find<StageInfoController>().stageTitle.text);
            Assert.Equal(new[] { "Pans" }, game.Find<BuildingController>().GetComponentsInChildren<BuildingData>().Select(b => b.id).Distinct());
        }

        [Fact]
        public void FrenchChallengesPutTheArticleBeforeTheAnimal()
        {
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetString("localizeLang", "localizeFr"); SaveData.SetInt("playerLevel", 4); });
            game.Do("wait 2.5\nclick profileButton\nwait 1");
            Assert.Equal("Obtiens un chat (Ville)", game.Find<ProfileController>().taskLabels[2].text);
        }

        [Fact]
        public void HorizontalSwipesChooseACharacterThenTheTutorialButtonShows()
        {
            using var game = new Game();
            // Before a character is chosen the tutorial button is hidden, so the click only prints
            // that.
            Assert.Equal("(playTutorialButton is not shown)\n", game.Do("wait 3\nclick playTutorialButton"));
            // Each right swipe moves on to the next character: first girl, then man.
            game.Do("swipe right");
            game.Wait(0.5f);
            Assert.Equal("girl", SaveData.GetString("playerId"));
            Assert.Equal("girl(Clone)", game.Find<PlayersManager>().GetPlayer().name);
            game.Do("swipe right\nwait 1.2");
            Assert.Equal("man", SaveData.GetString("playerId"));
            Assert.True(game.Shown("playTutorialButton"));
        }
    }
}
