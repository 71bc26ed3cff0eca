// 打ち込まれた命令を Unity の入力に変え、画面に見えるものを書き出す
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Parade.Example
{
    /// <summary>
    /// Turns one typed command into Engine input and reads the resulting scene back as text. Run
    /// dispatches on the first word and, after input commands, advances frames so the game can
    /// react before the answer is returned. Click and Describe share one idea of visibility:
    /// Resolve finds objects by name or path, and OnScreen drops hidden ones and ones slid off the
    /// right edge. Describe prints cloned rows with #n suffixes that can be typed back as click
    /// paths. Show hands the game's own printed messages on to Print.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Where every message goes; Program.Start points it at the console. While it is null, Show
        /// prints nothing.
        /// </summary>
        public static Action<string> Print;
        public static bool Log;
        /// <summary>
        /// Show prints messages with these prefixes even while Log is off. The test is StartsWith,
        /// so a message that only contains "Error" further in is not forced through.
        /// </summary>
        static readonly string[] alwaysShown = { "Exception", "Error", "share:", "OpenURL", "notification", "ad:", "store:", "leaderboard", "Application.Quit", "play games" };

        public static void Show(string what)
        {
            if (Log || alwaysShown.Any(what.StartsWith)) Print?.Invoke(what);
        }

        /// <summary>
        /// Taps and swipes start from this point. It is computed once, when the class initializes,
        /// from the screen size at that moment.
        /// </summary>
        static readonly Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// 一つの命令を実行し、答えを返す
        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            switch (words[0])
            {
                case "wait":
                    // A missing seconds argument throws an index error and a non-number throws a
                    // format error, and Program reports both as unreadable. With the invariant
                    // culture, "0.5" is read with a dot on any machine locale.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                case "tap":
                    Engine.Tap(center);
                    Engine.Run(2 * Engine.FrameStep);
                    return "";
                case "swipe":
                    var delta = words.Length < 2 ? Vector2.zero : words[1] switch
                    {
                        "up" => new Vector2(0, 80), "down" => new Vector2(0, -80), "left" => new Vector2(-80, 0), "right" => new Vector2(80, 0), _ => Vector2.zero
                    };
                    if (delta == Vector2.zero) return "swipe up|down|left|right\n";
                    Engine.Swipe(center, delta);
                    Engine.Run(3 * Engine.FrameStep);
                    return "";
                case "click":
                    if (words.Length < 2) return "click NAME [VALUE]\n";
                    var result = Click(words[1], words.Length > 2 ? words[2] : null);
                    Engine.Step();
                    return result;
                case "back":
                    Engine.PressKey(KeyCode.Escape);
                    Engine.Step();
                    return "";
                case "pause":
                case "resume":
                    Engine.SendApplicationPause(words[0] == "pause");
                    Engine.Step();
                    return words[0] == "pause" ? "(app in background)\n" : "(app back)\n";
                case "show":
                    return Describe();
                case "log":
                    Log = words.Length > 1 && words[1] == "on";
                    return "";
                default:
                    return "unknown command: " + words[0] + "\n";
            }
        }

        /// NAME は名前か Parent/Child の道（Child は Parent の下のどこか）。同じ名前が並ぶところは Name#n で n 番目（show の番号）
        static string Click(string path, string value)
        {
            // Keeps everything the path matches, minus hidden or off-screen objects; the rest of
            // Click decides by how many remain.
            var shown = Resolve(path).Where(OnScreen).ToList();
            // スライダーはその位置 (0〜1) を、ドロップダウンはその番号の項目を押す
            if (value != null && shown.Count == 1 && shown[0].GetComponents<Slider>().FirstOrDefault() is Slider slider) { slider.value = float.Parse(value, CultureInfo.InvariantCulture); return ""; }
            // Unlike the slider value, the dropdown index is parsed with the current culture, and
            // a non-number throws a FormatException for Program to report.
            if (value != null && shown.Count == 1 && shown[0].GetComponents<Dropdown>().FirstOrDefault() is Dropdown dropdown) { dropdown.value = int.Parse(value); return ""; }
            // With several matches, keeps those whose Selectable components are all interactable.
            // An object with no Selectable passes, because All over nothing is true.
            if (shown.Count > 1) shown = shown.Where(o => o.GetComponents<Selectable>().All(c => c.interactable)).ToList();
            if (shown.Count > 1) return "which one? " + string.Join(", ", shown.Select(Engine.PathOf)) + "\n";
            if (shown.Count == 1) return Engine.Click(shown[0]) ? "" : "(" + path + " does not respond)\n";
            // Nothing is left, so Resolve runs again without the screen filter. This tells a name
            // that matches nothing apart from one whose matches were all filtered out.
            return Resolve(path).Count == 0 ? "no " + path + "\n" : "(" + path + " is not shown)\n";
        }
        /// <summary>
        /// Walks the path one segment at a time. The first segment searches all live objects, and
        /// each later segment searches every descendant (not the object itself) of the previous
        /// matches, so "Result/homeButton" finds any homeButton below any Result. Split always
        /// yields at least one segment, so the result is a list and may be empty.
        /// </summary>
        static List<GameObject> Resolve(string path)
        {
            List<GameObject> found = null;
            foreach (var segment in path.Split('/'))
            {
                int nth = 0;
                string name = segment;
                // A trailing #n that parses as an integer is cut from the name: "Item#2" gives
                // Item and 2, while "A#B" fails to parse and is looked up whole. "#0" cuts the
                // suffix but picks no position.
                if (segment.Contains('#') && int.TryParse(segment.Substring(segment.LastIndexOf('#') + 1), out nth)) name = segment.Substring(0, segment.LastIndexOf('#'));
                var candidates = (found == null ? Engine.LiveObjects : found.SelectMany(o => o.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.gameObject)))
                    .Where(o => Clean(o.name) == name);
                // The position counts only shown matches and keeps at most one, so an n past the
                // count gives an empty list.
                if (nth > 0) candidates = candidates.Where(Engine.IsShown).Skip(nth - 1).Take(1);
                found = candidates.Distinct().ToList();
            }
            return found;
        }
        static string Clean(string name) => name.Replace("(Clone)", "");
        /// 見えていて、画面の中にある（右端につくパネル、pivot.x = 1 は、その幅より右へ出れば画面の外）
        static bool OnScreen(GameObject go)
        {
            // An ancestor can push the object off as well. Under a right-pinned panel 160 wide, x
            // 212 hides all children, while at x 52 they count if shown.
            for (var t = go.transform; t != null; t = t.parent)
                if (t is RectTransform r && r.pivot.x == 1 && r.anchoredPosition.x >= r.sizeDelta.x) return false;
            return Engine.IsShown(go);
        }

        /// 見えている画面: パネル、文字、プレイヤー、パレード、コイン
        public static string Describe()
        {
            var sb = new StringBuilder();
            var cam = Camera.main;
            var game = cam == null ? null : cam.GetComponent<GameManager>();
            if (game == null) return $"time {Engine.Time:0.00}s  (loading)\n";
            sb.AppendLine($"time {Engine.Time:0.00}s  beat {game.BeatCounter.Value}  state {game.gameState.Value}  coins {cam.GetComponent<PointManager>().CoinOwned.Value}  stage {SaveData.GetInt("stageIndex", 0)}  level {SaveData.GetInt("playerLevel", 0)}");
            var player = GameObject.Find("Players").transform;
            sb.AppendLine("player: " + string.Join(", ", Enumerable.Range(0, player.childCount).Select(i => player.GetChild(i).name.Replace("(Clone)", "") + " z" + player.GetChild(i).position.z.ToString("0.0"))));
            var members = GameObject.Find("Members").transform;
            var parade = Enumerable.Range(0, members.childCount).Select(i => members.GetChild(i).GetComponent<AnimalController>())
                .Where(a => a != null).GroupBy(a => a.id + (a.isEnemy ? " (enemy)" : "")).Select(g => g.Key + " x" + g.Count());
            sb.AppendLine("parade: " + string.Join(", ", parade));
            var markers = GameObject.Find("Markers").transform;
            var moles = markers.GetComponentsInChildren<MoleController>().Select(m => m.name.Replace("(Clone)", "") + " z" + m.transform.position.z.ToString("0.0"));
            if (moles.Any()) sb.AppendLine("markers: " + string.Join(", ", moles));
            // A panel counts as shown when it has an enabled Canvas and passes OnScreen. The
            // parentless root canvas and the always-on Screen and HUD are left out.
            var panels = Engine.LiveObjects.Where(o => o.GetComponents<Canvas>().Any(c => c.enabled) && OnScreen(o) && o.transform.parent != null && o.name != "Screen" && o.name != "HUD");
            sb.AppendLine("shown: " + string.Join(", ", panels.Select(o => o.name)));
            // 文字: リストの行（複製）は一行にまとめ、click の Name#n の番号をつける
            var texts = Engine.LiveObjects.SelectMany(o => o.GetComponents<Text>()).Where(t => !string.IsNullOrEmpty(t.text) && OnScreen(t.gameObject));
            var rows = new Dictionary<string, int>();
            // Texts are grouped by their nearest ancestor whose name ends in (Clone), so all texts
            // of one list row share a line. A text outside any row forms its own group.
            foreach (var group in texts.GroupBy(t => Row(t.transform)?.gameObject ?? t.gameObject))
            {
                string path = Clean(Engine.PathOf(group.Key)).Replace("Canvas/", "");
                if (group.Key.name.EndsWith("(Clone)"))
                {
                    // Counts clones per path in the order met, so two rows under one path print as
                    // path#1 and path#2.
                    rows[path] = rows.TryGetValue(path, out var n) ? n + 1 : 1;
                    path += "#" + rows[path];
                }
                sb.AppendLine("  " + path + ": " + string.Join(" | ", group.Select(t => t.text.Replace("\n", " "))));
            }
            return sb.ToString();
        }
        static Transform Row(Transform t) => t == null ? null : t.name.EndsWith("(Clone)") ? t : Row(t.parent);
    }
}
