/*
 * Test harness: Game boots the example program in a fresh temporary data folder, with save data
 * prepared before boot, then drives it through text commands, engine steps and lookups on live
 * objects. Play adds extension helpers that work out how far a beat lies ahead in the looping
 * track and time inputs to it, plus routines that start a battle, play turns and answer the
 * enemy's pattern. Tests run one at a time because the engine, SaveData and GameManager statics
 * are shared by every Game.
 */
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
        /// <summary>
        /// A new GUID for each instance gives every Game its own data folder.
        /// </summary>
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "parade-test-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Printed = new List<string>();

        /// prepare: 起動前の保存データ。copyFrom: 前の実行のデータフォルダ（新しい起動）
        public Game(Action prepare = null, string copyFrom = null)
        {
            Directory.CreateDirectory(DataPath);
            if (copyFrom != null)
                foreach (var f in Directory.GetFiles(copyFrom)) File.Copy(f, Path.Combine(DataPath, Path.GetFileName(f)));
            // The engine is pointed at the folder only after any copied files are in place, so the
            // copy acts like data left by an earlier run.
            Engine.Reset(DataPath);
            // 新しいプロセスの静的な値
            GameManager.WalkSpeed.Value = GameManager.NormalSpeed;
            GameManager.TimeOfFirstBeatCounter = 0;
            // prepare runs after the reset and the static values are set, and SaveData.Save writes
            // its changes before the program starts, so boot reads them.
            prepare?.Invoke();
            SaveData.Save();
            // A fixed seed makes the game's random choices repeat from run to run.
            UnityEngine.Random.InitState(7);
            // Printed collects every line the program prints.
            Program.Start(DataPath, Printed.Add);
        }

        /// <summary>
        /// Each line runs as one host command, and the outputs are joined in order.
        /// </summary>
        public string Do(string commands) => string.Concat(commands.Split('\n').Select(Host.Run));
        public void Wait(float seconds) => Engine.Run(seconds);
        public T Get<T>() => Camera.main.GetComponent<T>();
        /// <summary>
        /// Returns the first component of type T on any live object; First throws when there is
        /// none.
        /// </summary>
        public T Find<T>() where T : Component => Engine.LiveObjects.SelectMany(o => o.GetComponents<T>()).First();
        /// <summary>
        /// A name counts as shown only when an object with that name has an enabled Canvas and the
        /// engine reports it as shown.
        /// </summary>
        public bool Shown(string name) => Engine.LiveObjects.Any(o => o.name == name && o.GetComponents<UnityEngine.UI.Canvas>().Any(c => c.enabled) && Engine.IsShown(o));
        /// チュートリアルを終えたデータ
        public static void TutorialDone() { SaveData.SetInt("isTutorialDone", 1); SaveData.SetInt("difficulty", 1); }
        public IEnumerable<string> Events => Engine.Events;

        public void Dispose()
        {
            // Any logged event that starts with Exception fails the test here; an IOException
            // while deleting the folder is ignored.
            var error = Engine.Events.FirstOrDefault(e => e.StartsWith("Exception"));
            Assert.True(error == null, error);
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}

namespace Parade.Tests
{
    public static class Play
    {
        /// 非公開のフィールド（バトルの状態など）を読む
        public static T Field<T>(this object o, string name) =>
            (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
        public static BattleData Battle(this Game game) => game.Get<BattleManager>().Field<BattleData>("battleData");

        /// 拍 beat が今から何拍先か（曲の長さで折り返す）
        public static float Ahead(int beat)
        {
            // now is the current position in sixteenth-beats, counted from TimeOfFirstBeatCounter.
            float now = (Time.time - GameManager.TimeOfFirstBeatCounter) / GameManager.TimePer16Beat;
            // Adding one and a half lengths and taking the remainder again keeps the value
            // positive, and subtracting half a length centres it, so the result lies from -L/2 up
            // to L/2. For example, with L = 64, beat 2 and now 62: (-60 % 64 + 96) % 64 - 32 = 36
            // - 32 = 4 beats ahead.
            return ((beat - now) % GameManager.BeatOfBGMLength + GameManager.BeatOfBGMLength * 1.5f) % GameManager.BeatOfBGMLength - GameManager.BeatOfBGMLength / 2f;
        }

        /// 拍 beat の「ちょうど」まで待ち、入力が届くフレームを合わせて動く（move: 0 タップ、2/4/6/8 スワイプ）
        public static void ActOnBeat(this Game game, int beat, int move, float offset = 0)
        {
            // The input is sent this many frames early: one frame for a tap and two for a swipe.
            int lag = move == 0 ? 1 : 2;
            // Beats ahead plus offset become seconds and then whole frames. For example, 2 beats
            // with TimePer16Beat 0.125 and FrameStep 1/60 give 15 frames, minus the lag. A
            // negative count means the input is sent at once.
            int frames = Mathf.RoundToInt((Ahead(beat) + offset) * GameManager.TimePer16Beat / Engine.FrameStep) - lag;
            for (int i = 0; i < frames; i++) Engine.Step();
            // Move codes map 2 to down, 8 to up, 4 to left and anything else to right.
            game.Do(move == 0 ? "tap" : "swipe " + (move == 2 ? "down" : move == 8 ? "up" : move == 4 ? "left" : "right"));
        }

        /// チュートリアルを終えたデータでバトルを始める
        public static Game StartBattle(Action prepare = null)
        {
            var game = new Game(() => { Game.TutorialDone(); prepare?.Invoke(); });
            // Waits until boot is over, then presses start.
            game.Do("wait 2.5\nclick startButton");
            return game;
        }

        /// 新しい仲間: 写真を撮って、仲間に加える
        public static void TakeNewMember(this Game game)
        {
            game.Do("wait 2.5\nclick shotButton\nwait 1\nclick continueButtonSuccess\nwait 0.5");
        }

        /// 何もせずにゲームオーバーを待ち、結果からコインショップを開く
        public static void OpenCoinShopFromTheResult(this Game game)
        {
            // Waits at most 3600 frames for either the game-over panel or the result.
            for (int f = 0; f < 3600 && !game.Shown("gameOver") && !game.Shown("Result"); f++) Engine.Step();
            game.Do("click gameoverEndButton\nwait 2\nclick buttonCoinShop\nwait 1");
        }

        /// 何ターンも返す（新しい仲間は写真を撮って加える）
        public static void PlayTurns(this Game game, int turns)
        {
            for (int i = 0; i < turns; i++)
            {
                game.RepeatPattern();
                game.Wait(0.1f);
                // A popup after a turn means a new member, which is taken before the next turn.
                if (game.Battle().battleState.Value == BattleState.ShowingPopup) game.TakeNewMember();
            }
        }

        /// 敵のパターンを拍どおりに返し、間のコインも取る。Easy はタップ。返した拍の数
        public static int RepeatPattern(this Game game, int maxSeconds = 20, bool coins = true)
        {
            var checker = game.Get<BeatChecker>();
            // Difficulty 0 is Easy, and a missing key counts as 1.
            bool easy = SaveData.GetInt("difficulty", 1) == 0;
            int hits = 0;
            // Waits at most maxSeconds * 60 frames for the enemy's beats to appear.
            for (int f = 0; f < maxSeconds * 60 && checker.enemyBeats.Count == 0; f++) Engine.Step();
            while (checker.enemyBeats.Count > 0)
            {
                // The beat nearest ahead comes next, even across the track's wrap.
                var next = checker.enemyBeats.OrderBy(kv => Ahead(kv.Key)).First();
                // A coin beat is taken only when it is more than half a beat ahead and more than
                // 1.5 beats before the next enemy beat, which leaves room for both inputs. Coins
                // are always swiped down, or tapped on Easy.
                var coin = checker.coinBeats.Where(c => coins && Ahead(c) > 0.5f && Ahead(c) < Ahead(next.Key) - 1.5f).OrderBy(Ahead).ToList();
                if (coin.Count > 0) game.ActOnBeat(coin[0], easy ? 0 : 2);
                else
                {
                    game.ActOnBeat(next.Key, easy ? 0 : next.Value);
                    hits++;
                }
                // The loop ends only when the checker has dropped every answered beat from
                // enemyBeats.
                Engine.Run(0.05f);
            }
            // Coin inputs are not counted in hits.
            return hits;
        }
    }
}
