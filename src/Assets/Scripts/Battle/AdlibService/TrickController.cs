using UnityEngine;

// プレイヤーの自由な動きから技を見つけ、点と名前をチャレンジへ送る
public class TrickController : MonoBehaviour
{
    AdlibChecker adlibChecker = new AdlibChecker();

    /// <summary>
    /// A null beat array scores nothing. Each trick adds to data.trickPoint, and the challenge
    /// receives the running total after every trick.
    /// </summary>
    public void CheckTrick(int[] playerBeat, BattleData data)
    {
        if (playerBeat == null)
        {
            return;
        }
        ChallengeManager challengeManager = Camera.main.GetComponent<ChallengeManager>();
        foreach (AdlibChecker.Trick trick in adlibChecker.CheckAdlib(playerBeat))
        {
            int point = adlibChecker.GetPoint(trick);
            data.trickPoint += point;
            Debug.Log("trick: " + LocalizationManager.instance.GetLocalizedValue(adlibChecker.GetName(trick)) + " +" + point);
            challengeManager.trickNameObserver.OnNext(trick);
            challengeManager.trickPointObserver.OnNext(data.trickPoint); // チャレンジはこのゲームの合計を見る
        }
    }
}
