using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Parade.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Parade.Tests
{
    /// ゲームを example と同じシーンで起動し、命令で動かす
    public class Game : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "parade-test-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Printed = new List<string>();

        public Game(Action<string> prepare = null)
        {
            Directory.CreateDirectory(DataPath);
            Engine.Reset(DataPath);
            prepare?.Invoke(DataPath);
            UnityEngine.Random.InitState(7);
            Program.Start(DataPath, Printed.Add);
        }

        public string Do(string commands) => string.Concat(commands.Split('\n').Select(Host.Run));
        public void Wait(float seconds) => Engine.Run(seconds);
        public T Get<T>() => Camera.main.GetComponent<T>();
        public T Find<T>() where T : Component => Engine.LiveObjects.SelectMany(o => o.GetComponents<T>()).First();
        public IEnumerable<string> Events => Engine.Events;

        public void Dispose()
        {
            Assert.DoesNotContain(Engine.Events, e => e.StartsWith("Exception"));
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
