using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

// プレイヤーの入力を拍に照らして判定する（Main Camera）
public class BeatChecker : MonoBehaviour
{
    public PlayersManager playersManager;

    // 拍のインデックス → 求める動き（BattleManager が入れる）
    public Dictionary<int, int> enemyBeats = new Dictionary<int, int>();
    public List<int> coinBeats = new List<int>();

    public Subject<int[]> successBeatStream = new Subject<int[]>(); // {拍, 評価 3:awesome 2:brilliant 1:cool}
    public Subject<int> failBeatStream = new Subject<int>();
    public Subject<int> ignoreBeatStream = new Subject<int>();
    public Subject<int> getCoinStream = new Subject<int>();
    public Subject<int> failCoinStream = new Subject<int>();

    // 判定の幅（16 分の 1 拍の何倍か）
    const float Window = 1f;
    const float AwesomeWindow = 0.3f;
    const float BrilliantWindow = 0.6f;

    GameManager gameManager;

    void Start()
    {
        gameManager = GetComponent<GameManager>();
        TouchManager touchManager = GetComponent<TouchManager>();

        touchManager.swipeStream
            .Where(_ => SaveData.GetInt("difficulty", 1) != 0)
            .Subscribe(n => Judge(n))
            .AddTo(this);

        touchManager.tapStream
            .Where(_ => SaveData.GetInt("difficulty", 1) == 0)
            .Subscribe(_ =>
            {
                playersManager.PlayAction(0);
                Judge(0);
            })
            .AddTo(this);
    }

    void Update()
    {
        if (gameManager.BeatCounter.Value < 0)
        {
            return;
        }
        float now = CurrentBeat();
        foreach (int beat in enemyBeats.Keys.ToList())
        {
            if (Distance(beat, now) < -Window)
            {
                enemyBeats.Remove(beat);
                ignoreBeatStream.OnNext(beat);
            }
        }
        foreach (int beat in coinBeats.ToList())
        {
            if (Distance(beat, now) < -Window)
            {
                coinBeats.Remove(beat);
                failCoinStream.OnNext(beat);
            }
        }
    }

    // 今の拍（小数）。拍 n の「ちょうど」は TimeOfFirstBeatCounter + n * TimePer16Beat
    float CurrentBeat()
    {
        return (Time.time - GameManager.TimeOfFirstBeatCounter) / GameManager.TimePer16Beat;
    }

    // 拍 beat が今からどれだけ先か（曲の長さで折り返す）
    static float Distance(int beat, float now)
    {
        float d = (beat - now) % GameManager.BeatOfBGMLength;
        if (d >= GameManager.BeatOfBGMLength / 2f) d -= GameManager.BeatOfBGMLength;
        if (d < -GameManager.BeatOfBGMLength / 2f) d += GameManager.BeatOfBGMLength;
        return d;
    }

    // move: スワイプの向き (2,4,6,8)、タップは 0
    void Judge(int move)
    {
        if (gameManager.BeatCounter.Value < 0)
        {
            return;
        }
        float now = CurrentBeat();
        var near = enemyBeats.Keys.Where(b => Mathf.Abs(Distance(b, now)) <= Window).OrderBy(b => Mathf.Abs(Distance(b, now)));
        if (near.Any())
        {
            int beat = near.First();
            if (IsSameMove(move, enemyBeats[beat]))
            {
                float gap = Mathf.Abs(Distance(beat, now));
                int rate = gap <= AwesomeWindow ? 3 : gap <= BrilliantWindow ? 2 : 1;
                successBeatStream.OnNext(new int[] { beat, rate });
            }
            else
            {
                failBeatStream.OnNext(beat);
            }
            return;
        }
        var coin = coinBeats.Where(b => Mathf.Abs(Distance(b, now)) <= Window).OrderBy(b => Mathf.Abs(Distance(b, now)));
        if (coin.Any())
        {
            getCoinStream.OnNext(coin.First());
        }
    }

    // タップ (Easy) は何にでも合う。左右のハイハットはどちらの向きでもよい（マーカーは同じ）
    static bool IsSameMove(int move, int expected)
    {
        if (move == 0 || move == expected)
        {
            return true;
        }
        return (move == 4 || move == 6) && (expected == 4 || expected == 6);
    }
}
