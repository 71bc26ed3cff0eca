using System.Linq;
using UnityEngine;
using Xunit;

namespace Parade.Tests
{
    public class ScratchTests
    {
        [Fact]
        public void Scratch()
        {
            using var game = new Game();
            for (int i = 0; i < 10; i++) {
                game.Wait(0.5f);
                System.Console.WriteLine(Time.time + " beat " + (Camera.main ? game.Get<GameManager>().BeatCounter.Value.ToString() + " " + game.Get<GameManager>().gameState.Value : "-") + " " + Engine.Events.Count + " " + string.Join("|", Engine.Events.Where(e => e.StartsWith("sound")).Take(3)));
            }
        }
    }
}
