/*
 * Runs the end-of-round result panel. ShowResult passes the round's numbers to SetResult, which
 * fills in the labels, works out the total points and the coins earned, sends scores to the
 * leaderboard, stores per-difficulty best scores in SaveData and credits coins to
 * pointManager.CoinOwned. It then starts ShowEachPoint to animate the rows and the coin counter.
 * OpenResult and FoldResult slide the panel in and out, and isShowingResult records which one ran
 * last so the fold button can toggle. SetResult sets gotCoinNum and gotCoinInBattleNum, which the
 * coroutine and the rewarded-ad handler read later, so SetResult must run before either of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using DG.Tweening;
using UniRx;
using TapticPlugin;
using GooglePlayGames;
using UnityEngine.Analytics;

/// <summary>
/// Reads its own Canvas, Animator and RectTransform and its parent's RectTransform. It also uses
/// PointManager, AudioManager, AdManager and CameraController on the main camera.
/// </summary>
public class ResultController : MonoBehaviour {

    public Text membersNum, coinsNum, topNum;
    public GameObject resultButtons;
    /// <summary>
    /// eachPoints, eachMemberNum and eachCoinNum are indexed in parallel by ShowEachPoint, and the
    /// loop length comes from eachPoints. The other two arrays, and the rate array given to
    /// ShowResult, need at least as many elements.
    /// </summary>
    public GameObject[] eachPoints;
    public Text[] eachMemberNum;
    public Text[] eachCoinNum;
    public Text coinGotNum;
    public Text coinGotCoinNum;
    public Text trickNum;
    public Text trickCoinNum;
    public Text totalPointNum;
    public Button homeButton, retryButton, coinsButton, rankingButton;
    public Image rankingIcon;
    public Sprite rankingIconSprite;

    public Button foldButton;
    public GameObject iconArrow;
    public Text foldText;

    public Button buttonCoinShop;

    public PopupController popupController;
    public ScreenController screenController;

    public Animator animator;

    public Text ownedCoinBottomBar;
    public Text difficultyText;

    public CoinShopController coinShopController;

    /// <summary>
    /// gotCoinNum is the round's full coin amount (battle coins + trick points + weighted rate
    /// points), and gotCoinInBattleNum is only the battle coins; SetResult credits the difference.
    /// </summary>
    int gotCoinNum, gotCoinInBattleNum;
    /// <summary>
    /// Set by OpenResult and cleared by FoldResult; TurnCloseButton reads it to choose which one to
    /// call.
    /// </summary>
    bool isShowingResult = false;

    LeaderBoard leaderBoard;
    PointManager pointManager;

    /// <summary>
    /// These fire only after HideResult has run, so subscribers see the panel already folding.
    /// </summary>
    public Subject<Unit> TapRetryButton = new Subject<Unit>();
    public Subject<Unit> TapHomeButton = new Subject<Unit>();

    void Start() {
        // Cached here, and SetResult needs both this and leaderBoard, so Start must run before the
        // first ShowResult.
        pointManager = Camera.main.GetComponent<PointManager>();

        leaderBoard = new LeaderBoard();

        homeButton.onClick.AddListener(() => {
            HomeButton();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonOff();
        });
        retryButton.onClick.AddListener(() => {
            RetryButton();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonPlay();
        });
        coinsButton.onClick.AddListener(()=>{
            CoinsButton();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });
        rankingButton.onClick.AddListener(()=>{
            RankingButton();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });
        foldButton.onClick.AddListener(()=>{
            TurnCloseButton();
            TapticManager.Impact(ImpactFeedback.Light);
        });
        buttonCoinShop.onClick.AddListener(()=>{
            coinShopController.ShowCoinShop();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });

        animator = GetComponent<Animator>();

        // Keeps the bottom-bar coin label and the shop button size in step with the owned coins,
        // including the credits added in SetResult and SuccessWatchAd.
        pointManager.CoinOwned.Subscribe(n => {
            ownedCoinBottomBar.text = n.ToString();
            buttonCoinShop.GetComponent<AdjustRectOfShopButton>().AdjustCoinButtonRect();
            ownedCoinBottomBar.GetComponent<AdjustRectWithText>().CheckBound(false);
        });

        AdManager adManager = Camera.main.GetComponent<AdManager>();
        // Only rewards for the TwiceGotCoin ad reach SuccessWatchAd; other rewarded ads are
        // filtered out here.
        adManager.rewardedStream.Where(n => n == AdManager.AdName.TwiceGotCoin).Subscribe(_ => {
            SuccessWatchAd();
        });

        rankingIcon.sprite = rankingIconSprite;
    }

    /// <summary>
    /// Shows the buttons canvas, fills and opens the panel, then fades the button group's alpha
    /// from its current value to 1 over 0.5 s after a 0.3 s delay.
    /// </summary>
    public void ShowResult(int memberNum, int[] eachRateNum, int coinNum, int trickPoint) {
        resultButtons.GetComponent<Canvas>().enabled = true;

        SetResult(memberNum, eachRateNum, coinNum, trickPoint);
        OpenResult();

        DOTween.To(
            () => {
                return resultButtons.GetComponent<CanvasGroup>().alpha;
            },
            alpha => {
                resultButtons.GetComponent<CanvasGroup>().alpha = alpha;
            },
            1.0f,
            0.5f).SetEase(Ease.OutCubic).SetDelay(0.3f);
    }

    void OpenResult() {
        isShowingResult = true;

        GetComponent<Canvas>().enabled = true;

        // On short screens the panel takes the parent's full height, for example a parent of 400
        // gives a height of 400; otherwise it is fixed at 294. TurnCloseButton uses the same 500
        // threshold when it sets the camera mode.
        if (transform.parent.gameObject.GetComponent<RectTransform>().rect.height < 500.0f) {
            GetComponent<RectTransform>().sizeDelta =
                new Vector2(GetComponent<RectTransform>().sizeDelta.x, transform.parent.gameObject.GetComponent<RectTransform>().rect.height);
        } else {
            GetComponent<RectTransform>().sizeDelta =
                new Vector2(GetComponent<RectTransform>().sizeDelta.x, 294.0f);
        }

        // Slides the panel up to the anchor origin. FoldResult moves it back down by its own
        // height.
        DOTween.To(
            () => {
                return GetComponent<RectTransform>().anchoredPosition;
            },
            position => {
                GetComponent<RectTransform>().anchoredPosition = position;
            },
            new Vector2(0.0f, 0.0f),
            0.5f).SetEase(Ease.OutCubic);

        // The arrow points up (0°) when open and flips to 180° when folded. The label names the
        // action the next tap will do.
        iconArrow.transform.DORotate(Vector3.zero, 0.5f).SetEase(Ease.InOutCubic);
        foldText.text = LocalizationManager.instance.GetLocalizedValue("RESULT_CLOSE");
    }

    void FoldResult() {
        isShowingResult = false;

        // Target y is minus the panel height, for example -294, which puts it just below its
        // anchor. The Canvas is disabled only on completion so the slide stays visible.
        DOTween.To(
            () => {
                return GetComponent<RectTransform>().anchoredPosition;
            },
            position => {
                GetComponent<RectTransform>().anchoredPosition = position;
            },
            new Vector2(0.0f, -GetComponent<RectTransform>().sizeDelta.y),
            0.5f).SetEase(Ease.InCubic).OnComplete(() => {
                GetComponent<Canvas>().enabled = false;
            });

        iconArrow.transform.DORotate(Vector3.forward * 180.0f, 0.5f).SetEase(Ease.InOutCubic);
        foldText.text = LocalizationManager.instance.GetLocalizedValue("RESULT_OPEN");
    }

    /// <summary>
    /// The buttons canvas is hidden at once while the panel is still sliding out.
    /// </summary>
    public void HideResult() {
        FoldResult();

        resultButtons.GetComponent<Canvas>().enabled = false;
    }

    void SetResult(int memberNum, int[] eachRateNum, int coinNum, int trickPoint) {
        // Works on a copy so that later changes to the caller's array do not alter what the
        // coroutine started below displays over the next frames.
        int[] eachRateNumCopy = new int[eachRateNum.Length];
        System.Array.Copy(eachRateNum, eachRateNumCopy, eachRateNum.Length);

        membersNum.text = memberNum.ToString();
        // Stays "0" until ShowEachPoint's final tween starts counting from the battle coins.
        coinsNum.text = "0";
        coinGotNum.text = coinNum.ToString();
        coinGotCoinNum.text = coinNum.ToString();
        // The " x 2" suffix only changes the label; the actual doubled credit is made near the end
        // of this method.
        if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
            coinGotCoinNum.text += " x 2";
        }
        coinGotCoinNum.GetComponent<AdjustRectWithText>().CheckBound(false);
        trickNum.text = trickPoint.ToString();
        trickCoinNum.text = trickPoint.ToString();
        if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
            trickCoinNum.text += " x 2";
        }
        trickCoinNum.GetComponent<AdjustRectWithText>().CheckBound(false);

        // Defaults to 1 when no difficulty is saved. A value matching none of the four cases
        // leaves difficultyText and topNum as they were and skips the best-score updates.
        int difficulty = SaveData.GetInt("difficulty", 1);
        if (difficulty == (int)Difficulty.Easy) {
            difficultyText.text = "- " + LocalizationManager.instance.GetLocalizedValue("DIIFFICULTY_EASY") + " -";
        } else if (difficulty == (int)Difficulty.Normal) {
            difficultyText.text = "- " + LocalizationManager.instance.GetLocalizedValue("DIIFFICULTY_NORMAL") + " -";
        } else if (difficulty == (int)Difficulty.Hard) {
            difficultyText.text = "- " + LocalizationManager.instance.GetLocalizedValue("DIIFFICULTY_HARD") + " -";
        } else if (difficulty == (int)Difficulty.Extreme) {
            difficultyText.text = "- " + LocalizationManager.instance.GetLocalizedValue("DIIFFICULTY_EXTREME") + " -";
        }

        // gotCoinNum starts at coins + trick points and has the weighted rate points added in the
        // loop below.
        gotCoinNum = coinNum + trickPoint;
        gotCoinInBattleNum = coinNum;
        {
            // The count tween uses a local so that the label climbs from 0 to memberNum over 0.3
            // s.
            int mNum = 0;
            DOTween.To(
                () => {
                    return mNum;
                },
                _num => {
                    mNum = _num;
                },
                memberNum,
                0.3f).SetEase(Ease.Linear).OnUpdate(() => {
                    membersNum.text = mNum.ToString();
                });
        }
        int totalPoint = trickPoint + coinNum;
        // Entry i is weighted by Length - i, so earlier entries count more. For example {2,1,3}
        // gives 2·3 + 1·2 + 3·1 = 11. With coinNum 5 and trickPoint 4, both gotCoinNum and
        // totalPoint become 20.
        for (int i = 0; i < eachRateNumCopy.Length; i++) {
            gotCoinNum += (eachRateNumCopy[i] * (eachRateNumCopy.Length - i));
            totalPoint += (eachRateNumCopy[i] * (eachRateNumCopy.Length - i));
        }

        // The coroutine runs over later frames, while the leaderboard and SaveData work below
        // finish in this call.
        StartCoroutine(ShowEachPoint(eachRateNumCopy));

        //runank send
        leaderBoard.SendScore(memberNum, difficulty);
        leaderBoard.SendTotalPoint(totalPoint, difficulty);

        // Each difficulty branch follows the same pattern: the best member count is replaced only
        // if strictly exceeded, and only then is a "BestScore" analytics event sent. topNum is
        // read after the update so it shows the new best, and the best total is kept the same way
        // under its own key.
        if (difficulty == (int)Difficulty.Easy) {
            if (SaveData.GetInt("topScoreEasy") < memberNum) {
                SaveData.SetInt("topScoreEasy", memberNum);

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("score", memberNum);
                parameters.Add("difficluty", SaveData.GetInt("difficulty"));
                AnalyticsEvent.Custom("BestScore", parameters);
            }

            topNum.text = LocalizationManager.instance.GetLocalizedValue("TOP") + " " + SaveData.GetInt("topScoreEasy");

            if (SaveData.GetInt("topTotalScoreEasy") < totalPoint) {
                SaveData.SetInt("topTotalScoreEasy", totalPoint);
            }
        } else if (difficulty == (int)Difficulty.Normal) {
            if (SaveData.GetInt("topScoreNormal") < memberNum) {
                SaveData.SetInt("topScoreNormal", memberNum);

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("score", memberNum);
                parameters.Add("difficluty", SaveData.GetInt("difficulty"));
                AnalyticsEvent.Custom("BestScore", parameters);
            }

            topNum.text = LocalizationManager.instance.GetLocalizedValue("TOP") + " " + SaveData.GetInt("topScoreNormal");

            if (SaveData.GetInt("topTotalScoreNormal") < totalPoint) {
                SaveData.SetInt("topTotalScoreNormal", totalPoint);
            }
        } else if (difficulty == (int)Difficulty.Hard) {
            if (SaveData.GetInt("topScoreHard") < memberNum) {
                SaveData.SetInt("topScoreHard", memberNum);

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("score", memberNum);
                parameters.Add("difficluty", SaveData.GetInt("difficulty"));
                AnalyticsEvent.Custom("BestScore", parameters);
            }

            topNum.text = LocalizationManager.instance.GetLocalizedValue("TOP") + " " + SaveData.GetInt("topScoreHard");

            if (SaveData.GetInt("topTotalScoreHard") < totalPoint) {
                SaveData.SetInt("topTotalScoreHard", totalPoint);
            }
        } else if (difficulty == (int)Difficulty.Extreme) {
            if (SaveData.GetInt("topScoreExtreme") < memberNum) {
                SaveData.SetInt("topScoreExtreme", memberNum);

                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("score", memberNum);
                parameters.Add("difficluty", SaveData.GetInt("difficulty"));
                AnalyticsEvent.Custom("BestScore", parameters);
            }

            topNum.text = LocalizationManager.instance.GetLocalizedValue("TOP") + " " + SaveData.GetInt("topScoreExtreme");

            if (SaveData.GetInt("topTotalScoreExtreme") < totalPoint) {
                SaveData.SetInt("topTotalScoreExtreme", totalPoint);
            }
        }

        totalPointNum.text = totalPoint.ToString();
        // Battle coins are left out of this credit. In the example above, 20 - 5 = 15 is added,
        // and with "coindoubler" the same amount is added again for 30.
        pointManager.CoinOwned.Value += gotCoinNum - gotCoinInBattleNum;
        Debug.Log("SetResult gotCoinNum: " + gotCoinNum);
        if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
            Debug.Log("Contains coinDoubler: " + gotCoinNum);
            pointManager.CoinOwned.Value += gotCoinNum - gotCoinInBattleNum;
        }

        // The ad button appears 1.5 s later, after the row animations have had time to run.
        ShowCoinButton();
    }

    public void HomeButton() {
        HideResult();
        TapHomeButton.OnNext(Unit.Default);
    }

    void RetryButton() {
        HideResult();
        TapRetryButton.OnNext(Unit.Default);
    }

    void CoinsButton() {

        // The result arrives later through rewardedStream, which Start routes to SuccessWatchAd.
        Camera.main.GetComponent<AdManager>().ShowAd(AdManager.AdName.TwiceGotCoin);
    }

    /// <summary>
    /// Credits the whole gotCoinNum again, battle coins included, so 20 in the example, or 40 with
    /// "coindoubler". It then hides the ad button, and only the next ShowCoinButton call enables it
    /// again.
    /// </summary>
    void SuccessWatchAd() {
        Debug.Log("Success watch ad");

        int multipleRate = 2;
        pointManager.CoinOwned.Value += gotCoinNum;
        if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
            pointManager.CoinOwned.Value += gotCoinNum;
        }

        // The label counts from gotCoinNum to twice that, for example 20 to 40, whether or not the
        // doubler is owned; owning it only adds the suffix.
        int coin = gotCoinNum;
        DOTween.To(
            () => {
                return coin;
            },
            num => {
                coin = num;
            },
            gotCoinNum * multipleRate,
            0.5f).SetEase(Ease.Linear).OnUpdate(() => {
                coinsNum.text = coin.ToString();
            }).OnComplete(()=>{
                if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
                    coinsNum.text += " x 2";
                }
                coinsNum.GetComponent<AdjustRectWithText>().CheckBound(false);
            });

        coinsButton.GetComponent<Canvas>().enabled = false;
    }

    /// <summary>
    /// First hides every row and presets its member text to the weighted value. It then reveals the
    /// rows 0.1 s apart and finally counts coinsNum from the battle coins up to gotCoinNum over 1
    /// s, for example 5 to 20.
    /// </summary>
    IEnumerator ShowEachPoint(int[] point) {
        CanvasGroup[] cg = new CanvasGroup[eachPoints.Length];

        for (int i = 0; i < eachPoints.Length; i++) {
            cg[i] = eachPoints[i].GetComponent<CanvasGroup>();
            cg[i].alpha = 0.0f;
            // Uses the same weighting as SetResult, so each row's figures add up to the weighted
            // total.
            eachMemberNum[i].text = (point[i] * (point.Length - i)).ToString();
            eachCoinNum[i].text = 0.ToString();
        }

        for (int i = 0; i < eachPoints.Length; i++) {
            AnimateText(cg[i], eachCoinNum[i], point[i] * (point.Length - i));

            yield return new WaitForSeconds(0.1f);
        }

        int coin = gotCoinInBattleNum;
        DOTween.To(
            () => {
                return coin;
            },
            num => {
                coin = num;
            },
            gotCoinNum,
            1.0f).SetEase(Ease.Linear).OnUpdate(() => {
                coinsNum.text = coin.ToString();
            }).OnComplete(() => {
                if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
                    coinsNum.text += " x 2";
                }
                coinsNum.GetComponent<AdjustRectWithText>().CheckBound(false);
            });
    }

    /// <summary>
    /// Fades one row in and counts its coin text from 0 to coinNum over 0.5 s. The rect is
    /// rechecked on every update because the text width changes as the digits grow.
    /// </summary>
    void AnimateText(CanvasGroup cg, Text eachCoinText, int coinNum) {
        DOTween.To(
                () => {
                    return cg.alpha;
                },
                _num => {
                    cg.alpha = _num;
                },
                1.0f,
                0.5f).SetEase(Ease.Linear);

        int coin = 0;
        DOTween.To(
            () => {
                return coin;
            },
            num => {
                coin = num;
            },
            coinNum,
            0.5f).SetEase(Ease.Linear).OnUpdate(() => {
                eachCoinText.text = coin.ToString();

                eachCoinText.gameObject.GetComponent<AdjustRectWithText>().CheckBound(false);
            }).OnComplete(() => {
                if (SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler")) {
                    eachCoinText.text += " x 2";
                }
                eachCoinText.GetComponent<AdjustRectWithText>().CheckBound(false);
            });
    }

    void ShowCoinButton() {
        coinsButton.GetComponent<Canvas>().enabled = true;

        RectTransform coinRect = coinsButton.gameObject.GetComponent<RectTransform>();
        CanvasGroup canvas = coinsButton.gameObject.GetComponent<CanvasGroup>();

        // Adds one unit in each dimension to the button text's size on every call, so the growth
        // builds up across rounds.
        coinsButton.GetComponentInChildren<Text>().gameObject.GetComponent<RectTransform>().sizeDelta += Vector2.one;

        // The resting y is saved before the button is nudged 10 units down, so the slide returns
        // it exactly to where it started.
        float posY = coinRect.anchoredPosition.y;
        coinRect.anchoredPosition = new Vector2(coinRect.anchoredPosition.x, coinRect.anchoredPosition.y - 10);
        canvas.alpha = 0.0f;

        // After a 1.5 s delay, the slide up and the fade-in run together over 0.5 s.
        Sequence showing = DOTween.Sequence();
        showing.SetDelay(1.5f);
        showing.Append(
            DOTween.To(
            () => {
                return coinRect.anchoredPosition;
            },
            pos => {
                coinRect.anchoredPosition = pos;
            },
            new Vector2(coinRect.anchoredPosition.x, posY),
            0.5f).SetEase(Ease.OutCubic));
        showing.Join(
            DOTween.To(
                () => {
                    return canvas.alpha;
                },
                _num => {
                    canvas.alpha = _num;
                },
                1.0f,
                0.5f));
    }

    /// <summary>
    /// Toggles the panel. When it opens, the camera's first ResultMode flag is true only for
    /// parents taller than 500, which is the case where the panel keeps its fixed 294 height.
    /// </summary>
    void TurnCloseButton() {
        if (isShowingResult) {
            FoldResult();
            Camera.main.GetComponent<CameraController>().ResultMode(false, false);
            Camera.main.GetComponent<AudioManager>().PlayButtonOff();
        } else {
            OpenResult();
            Camera.main.GetComponent<CameraController>().ResultMode(transform.parent.gameObject.GetComponent<RectTransform>().rect.height > 500.0f, false);
            Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        }
    }

    /// <summary>
    /// Shows the leaderboard UI through the same LeaderBoard instance that SetResult uses to send
    /// scores.
    /// </summary>
    void RankingButton() {
        leaderBoard.ShowLeaderBoard();
    }
}
