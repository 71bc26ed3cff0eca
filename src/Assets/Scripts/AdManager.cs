/*
 * Shows a rewarded Unity Ads video for a requested reward kind and reports the outcome to Unity
 * Analytics and to subscribers. ShowAd stores the kind, then a coroutine polls each frame until
 * the placement is ready before showing it. The show callback publishes the stored kind on
 * rewardedStream when the video finished or failed, and clears the flag that IsShowing exposes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UniRx;

// 自作のスクリプトの場合はこんな感じで、動画から報酬を受け取った時に報酬を実際に与える実装をします（中身は任意）
public class AdManager : MonoBehaviour {

    /// <summary>
    /// Kept between ShowAd and the result callback, so a second ShowAd before the callback fires
    /// replaces the kind that gets reported and rewarded.
    /// </summary>
    AdName targetingAdName;
    public CoinShopController coinShopController;
    public ResultController resultController;
    public StageSelectController stageSelectController;
    public ScreenController screenController;
    public PopupController popupController;
    public UnityEngine.Audio.AudioMixer audioMixer;
    bool isShowing;
	/// <summary>
	/// Subscribers receive the AdName for which a reward should be given.
	/// </summary>
	public Subject<AdName> rewardedStream = new Subject<AdName> ();
    public string placementId = "rewardedVideo";

    void Start () {
		// 以下はご自身のゲームのものに差し替えてください
		string gameId = "YOUR_UNITY_ADS_GAME_ID";
		Advertisement.Initialize(gameId, false);
    }

    public void ShowAd (AdName _name)
    {
        targetingAdName = _name;
        AnalyticsEvent.AdOffer(true, AdvertisingNetwork.UnityAds, _name.ToString());
        StartCoroutine(WaitUntilReady(_name.ToString()));
    }
    IEnumerator WaitUntilReady(string adName)
    {
        // Polls once per frame with no timeout, so if the placement never becomes ready the
        // coroutine keeps running until this object is disabled or destroyed.
        while (!Advertisement.IsReady(placementId))
        {
            yield return null;
        }

        isShowing = true;

        var options = new ShowOptions();
        options.resultCallback = HandleShowResult;

        Advertisement.Show(placementId, options);
        AnalyticsEvent.AdStart(true, AdvertisingNetwork.UnityAds, adName);
    }
    void HandleShowResult(ShowResult result)
    {
        // Calls ResetCounter(-4) on the GameManager on this same object for every result, before
        // the outcome is checked.
        GetComponent<GameManager>().ResetCounter(-4);
        if (result == ShowResult.Finished)
        {
            rewardedStream.OnNext(targetingAdName);
            AnalyticsEvent.AdComplete(true, AdvertisingNetwork.UnityAds, targetingAdName.ToString());
        }
        else if (result == ShowResult.Skipped)
        {
            Debug.LogWarning("Video was skipped - Do NOT reward the player");
            AnalyticsEvent.AdSkip(true, AdvertisingNetwork.UnityAds, targetingAdName.ToString());
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Video failed to show");
            rewardedStream.OnNext(targetingAdName);
        }
        isShowing = false;
    }

    public bool IsShowing()
    {
        return isShowing;
    }
    public enum AdName
    {
        TwiceGotCoin,
        EarnCoin,
        ChangeStage,
        RetryGame,
        TwiceLoginBonus,
        RetryGetting,
    }
}
