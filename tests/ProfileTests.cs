/*
 * Checks character selection from the profile screen: which items may become the player, how the
 * choice is saved under playerId, and how it is applied to the spawned player. It also checks that
 * a paid character stays refused when the store answers unpaid. Items are addressed by their index
 * as CharacterItem#n.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void AFreePersonOrAnAnimalUnlockedByLevelBecomesThePlayer()
        {
            // Level 4 is set before start so that the item at index 7 can be picked later in this
            // test.
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetInt("playerLevel", 4); });
            game.Do("wait 2.5\nclick profileButton\nwait 1\nclick changePlayerButton\nwait 1\nclick CharacterItem#2/button\nwait 1");
            Assert.Equal("girl", SaveData.GetString("playerId"));
            // Unity names instantiated copies with a "(Clone)" suffix.
            Assert.Equal("girl(Clone)", game.Find<PlayersManager>().GetPlayer().name);
            Assert.Equal("Girl", game.Find<ProfileController>().nameLabel.text);
            game.Do("click changePlayerButton\nwait 1\nclick CharacterItem#7/button\nwait 1");
            Assert.Equal("Penguin", SaveData.GetString("playerId"));
            Assert.True(game.Find<PlayersManager>().GetPlayer().GetComponent<AnimalController>().isPlayer);
        }

        [Fact]
        public void ASavedPlayerThatIsNoCharacterFallsBackToTheFirst()
        {
            // No character matches this id, so the first character, boy, is expected to be spawned
            // instead.
            using var game = new Game(() => { Game.TutorialDone(); SaveData.SetString("playerId", "nobody"); });
            game.Wait(2.5f);
            Assert.Equal("boy(Clone)", game.Find<PlayersManager>().GetPlayer().name);
        }

        [Fact]
        public void APaidPersonAsksTheStoreIsAnsweredUnpaidAndStaysLocked()
        {
            using var game = new Game(Game.TutorialDone);
            game.Do("wait 2.5\nclick profileButton\nwait 1\nclick changePlayerButton\nwait 1");
            // The show command returns the visible screen as text, which here lists item 5 with
            // its price.
            Assert.Contains("CharacterItem#5: $0.99", game.Do("show"));
            game.Do("click CharacterItem#5/button\nwait 1.5");
            Assert.Contains("store: unpaid king", game.Events);
            // Passing "boy" as the default makes this check hold whether the key was left unset or
            // kept at boy.
            Assert.Equal("boy", SaveData.GetString("playerId", "boy"));
            Assert.Empty(SaveData.GetList("purchasedCharacter", new List<string>()));
            Assert.False(game.Shown("cover"));
        }
    }
}
