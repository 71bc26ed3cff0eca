/*
 * Shows and hides the game's popup overlays (new member capture and result, snackbar, login bonus,
 * app info, notification appeal) by enabling each popup's Canvas and firing Animator triggers on
 * this object. Start wires every button to a show or hide method, plus haptic feedback and a
 * sound, and publishes taps through public subjects for other scripts. Most hides fire an animator
 * trigger first and disable the canvas in a coroutine 0.5 seconds later so the out animation can
 * play. The login bonus amount is kept in coinNum between ShowLoginPopup and the doubled ad
 * reward. Sharing captures the photo area of the screen into a PNG in persistent storage and
 * passes that path to the share call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UnityEngine.UI;
using DG.Tweening;

public class PopupController : MonoBehaviour {

	// notification animations
	int hashShowNewFace = Animator.StringToHash ("ShowNewFace");
	/// <summary>
	/// Hashes are computed once per instance so SetTrigger skips string lookups, and each string
	/// has to match a trigger parameter in this object's Animator controller.
	/// </summary>
	int hashHideNewFace = Animator.StringToHash ("HideNewFace");
	int hashShowSnackBar = Animator.StringToHash ("ShowSnackbar");
    int hashShowLoginBonus = Animator.StringToHash("ShowLoginBonus");
    int hashHideLoginBonus = Animator.StringToHash("HideLoginBonus");
    int hashShowNotiAppeal = Animator.StringToHash("ShowNotificationAppeal");
    int hashHideNotiAppeal = Animator.StringToHash("HideNotificationAppeal");

    // popups
    public GameObject successPopup;
	public GameObject failedPopup;
	public GameObject successMessage;
	public Text successAnimalName;
	public GameObject takePicturePopup;
	public Text snackbarText;

	// success popup components
	public PhotoController photoSuccess;

	// failed popup components
	public PhotoController photoFailedRight;
	public PhotoController photoFailedLeft;

	// continue button
	public Button continueButtonSuccess;
	public Button shareButton;
	public Button continueButtonFailed;
    public Button retryButton;

    // memberLevelUP
    public MemberLevelController memberLevelController;

    // taketake picture
    public UniRx.Subject<Unit> tapShotButton;

	// screenController
	public ScreenController screenController;

    // logn bonus
    public GameObject loginPopups;
    public GameObject loginBonus;
    public Button getCoinButton;
    public Button getCoinTwiceButton;
    public Button getCoinCloseButton;
    public Text ernedCoin;
	public Text ernedCoinDescription;
    public Image coinLimit;

	// coin shop
	public CoinShopController coinShopController;

	// profile
	public ProfileController profileController;

	// share photo 
	public CameraModeController photoModeController;
	public GameObject photoSuccessGO;

	// app info
	public GameObject appInfo;
	public GameObject appInfoPopup;
	public Button closeAppInfoButton;

	// notification appeal
	public GameObject notiAppeal;
	public GameObject notiAppealPopup;
	public Button okButton;

	// apeal
	private string enemyName;

	// pointManager
	PointManager pointManager;

    /// <summary>
    /// pointManager is assigned here, so ShowLoginPopup and the coin buttons need Start to have run
    /// first.
    /// </summary>
    void Start()
    {
        pointManager = Camera.main.GetComponent<PointManager>();
		// The success popup is hidden before tapSuccessContinueButton fires, so subscribers react
		// after the hide animation has begun.
		continueButtonSuccess.onClick.AddListener (() => {
			HideNewFace();
			tapSuccessContinueButton.OnNext(Unit.Default);
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
		});
		shareButton.onClick.AddListener (() => {
			TapShareButton();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
		});
        getCoinButton.onClick.AddListener(() =>
        {
            // This path pays the single bonus by calling GetLoginBonus again rather than reading
            // coinNum, then records the claim time before starting the game.
            pointManager.CoinOwned.Value += pointManager.GetLoginBonus();
            Camera.main.GetComponent<TimeManager>().SaveLastBonusTime();
            HideLoginPopup();
            Camera.main.GetComponent<GameManager>().StartGame();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });
        getCoinTwiceButton.onClick.AddListener(() =>
        {
            // Only the ad is requested here; the doubled coins are paid in the rewardedStream
            // subscription below once the ad reports a reward.
            TapTwiceLoginBonus();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });
        getCoinCloseButton.onClick.AddListener(() =>
        {
            // The close button is only visible after SuccessWatchAdLG has paid the coins, so it
            // closes and starts the game without adding anything.
            HideLoginPopup();
            Camera.main.GetComponent<GameManager>().StartGame();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOff();
        });
		closeAppInfoButton.onClick.AddListener (() => {
			HideAppInfo();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOff();
		});
		okButton.onClick.AddListener (() => {
			HideNotificaitonAppeal();
			TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOff();
		});

        // ad
        AdManager ad = Camera.main.GetComponent<AdManager>();
        // Rewards for other ad names are filtered out, and the claim time is saved here because
        // this path skips the getCoinButton handler.
        ad.rewardedStream
            .Where(n => n == AdManager.AdName.TwiceLoginBonus)
            .Subscribe(_ =>
            {
                Camera.main.GetComponent<TimeManager>().SaveLastBonusTime();
                SuccessWatchAdLG();
                Camera.main.GetComponent<AudioManager>().PlayButtonOn();
            });

        // get component 
        tapShotButton = takePicturePopup.GetComponent<TakePictureController>().tapShotButoton;
    }

	/// <summary>
	/// The id must be a key in the member name dictionary; its value is the localization symbol for
	/// the display name.
	/// </summary>
	public void ShowTakePicture(string id) {
		// disable search room ui
		screenController.SetActiveBattleUI(false, 2.0f);

		// get symbol
		string symbol = Camera.main.GetComponent<ResourceManager>().GetNameMemberDictionary()[id];

		// set languege
		string srcText = LocalizationManager.instance.GetLocalizedValue(symbol);
		// Capitalises only the first character, e.g. "lion" becomes "Lion", so the localized value
		// must have at least one character.
		successAnimalName.text = srcText[0].ToString().ToUpper() + srcText.Substring(1);

		successMessage.GetComponent<Canvas>().enabled = true;
		// The success message stays up for two seconds, matching the delay given to
		// SetActiveBattleUI, before ShowFinder swaps in the camera popup.
		StartCoroutine (ShowFinder ());
	}

	IEnumerator ShowFinder(){
		yield return new WaitForSeconds (2.0f);
		successMessage.GetComponent<Canvas>().enabled = false;
		takePicturePopup.GetComponent<Canvas>().enabled = true;
    }

    public void HideTakePicture() {
		takePicturePopup.GetComponent<Canvas>().enabled = false;
    }

	public void ShowNewFace(string id) {
		// disable searching ui
		screenController.SetActiveBattleUI(false, 0f);
		takePicturePopup.GetComponent<Canvas>().enabled = false;


		// Each MaxHight child is sized from the parent RectTransform before the popup becomes
		// visible.
		MaxHight[] objs = GetComponentsInChildren<MaxHight> ();
		for (int i = 0; i < objs.Length; i++) {
			objs [i].SetHeight (transform.parent.GetComponent<RectTransform>());
		}



		// The sprite is read from TakePictureController, so this assumes a shot has already been
		// taken in the camera popup.
		photoSuccess.faceImage.sprite = takePicturePopup.GetComponent<TakePictureController>().GetSprite ();
		successPopup.GetComponent<Canvas> ().enabled = true;
		GetComponent<Animator>().SetTrigger (hashShowNewFace);
	}

	public void HideNewFace() {
		screenController.SetActiveBattleUI (true, 0f);
		GetComponent<Animator>().SetTrigger (hashHideNewFace);
		StartCoroutine (HideCanvas ());
	}

	/// <summary>
	/// Disables both result canvases because HideNewFace is shared by the success and failed paths;
	/// 0.5 seconds lets the hide animation finish first.
	/// </summary>
	IEnumerator HideCanvas() {
		yield return new WaitForSeconds (0.5f);
		successPopup.GetComponent<Canvas>().enabled = false;
		failedPopup.GetComponent<Canvas>().enabled = false;
	}

	public void ShowSnackbarGetMember(string id) {
        // get symbol
		string symbol = Camera.main.GetComponent<ResourceManager>().GetNameMemberDictionary()[id];

		string memberName = LocalizationManager.instance.GetLocalizedValue(symbol);
		// With the Korean language setting, the name is fetched with its subject particle attached
		// instead of the plain form.
		if (SaveData.GetString ("localizeLang", string.Empty) == "localizeKr") {
			memberName = LocalizationManager.instance.GetLocalizedValueParticle(symbol, LocalizationManager.ParticleType.Subjective, false);
		}
		string joinToMember = LocalizationManager.instance.GetLocalizedValue("NEWCOMER_JOINTOMEMBER");
		snackbarText.text = memberName + joinToMember;

		// The name is kept for Share, which builds its share text from it, so this method must run
		// before a share.
		this.enemyName = memberName;
		StartCoroutine (ShowSnackbar ());
	}

	IEnumerator ShowSnackbar() {
		yield return new WaitForSeconds (1f);
		GetComponent<Animator>().SetTrigger (hashShowSnackBar);
	}

	string MakeCapitalName (string id) {
		return id.ToUpper ();
	}

    public void ShowLoginPopup()
    {
        loginPopups.GetComponent<Canvas>().enabled = true;
        loginBonus.GetComponent<Canvas>().enabled = true;
        // Restores the claim buttons and hides the close button, undoing the state
        // SuccessWatchAdLG leaves from an earlier showing.
        getCoinButton.gameObject.SetActive(true);
        getCoinTwiceButton.gameObject.SetActive(true);
        getCoinCloseButton.gameObject.SetActive(false);
        GetComponent<Animator>().SetTrigger(hashShowLoginBonus);
        // Cached so the ad reward doubles the same amount the player was shown.
        coinNum = pointManager.GetLoginBonus();
        ernedCoin.text = coinNum.ToString();
		string srctext = LocalizationManager.instance.GetLocalizedValue ("LOGINBONUS_DESCRIPTION");
		// The localized template gets the coin count as its first format argument.
		ernedCoinDescription.text = string.Format (srctext, coinNum);
        // fillAmount is an Image fill fraction from 0 to 1 that shows how much of the bonus limit
        // has been used.
        coinLimit.fillAmount = Camera.main.GetComponent<TimeManager>().GetAmountOfLimit();
        ernedCoin.gameObject.GetComponent<AdjustRectWithText>().CheckBound(false);
    }

	// Login Bouns
	public Subject<Unit> tapFailedContinueButton = new Subject<Unit>();
	public Subject<Unit> tapSuccessContinueButton = new Subject<Unit>();
	int coinNum;
    void TapTwiceLoginBonus()
    {
        Camera.main.GetComponent<AdManager>().ShowAd(AdManager.AdName.TwiceLoginBonus);
    }
	public void SuccessWatchAdLG(){
        getCoinButton.gameObject.SetActive(false);
        getCoinTwiceButton.gameObject.SetActive(false);
        getCoinCloseButton.gameObject.SetActive(true);

        // With coinNum 50, 100 is added and shown. The single bonus was never added on this path,
        // so the total is 100 rather than 150.
        int newCoinNum = coinNum * 2;
        pointManager.CoinOwned.Value += newCoinNum;
        ernedCoin.text = newCoinNum.ToString();
		string srctext = LocalizationManager.instance.GetLocalizedValue ("LOGINBONUS_TWICE_DESCRIPTION");
		ernedCoinDescription.text = string.Format (srctext, newCoinNum);
        ernedCoin.gameObject.GetComponent<AdjustRectWithText>().CheckBound(false);
    }


    void HideLoginPopup()
    {
        GetComponent<Animator>().SetTrigger(hashHideLoginBonus);
        StartCoroutine(LateHideLoginPopup());
    }

    IEnumerator LateHideLoginPopup()
    {
        yield return new WaitForSeconds(0.5f);
        loginBonus.GetComponent<Canvas>().enabled = false;
        loginPopups.GetComponent<Canvas>().enabled = false;
    }

	// app info
	public void ShowAppInfo() {
		appInfo.GetComponent<Canvas>().enabled = true;
		// Starts at 90% scale and fully transparent. It fades in over 0.3 seconds and grows to
		// full size over 0.5 seconds with an ease-out curve.
		appInfoPopup.GetComponent<RectTransform>().localScale = Vector3.one * 0.9f;
		appInfo.GetComponent<CanvasGroup>().alpha = 0;
		const float DURATION = 0.3f;
		DOTween.To(() => appInfo.GetComponent<CanvasGroup>().alpha, (float size) => appInfo.GetComponent<CanvasGroup>().alpha = size, 1, DURATION);
		DOTween.To(() => appInfoPopup.GetComponent<RectTransform>().localScale, (Vector3 size) => appInfoPopup.GetComponent<RectTransform>().localScale = size, Vector3.one, DURATION + 0.2f).SetEase(Ease.OutCubic);
	}
	public void HideAppInfo() {
		const float DURATION = 0.3f;
		DOTween.To(() => appInfo.GetComponent<CanvasGroup>().alpha, (float size) => appInfo.GetComponent<CanvasGroup>().alpha = size, 0, DURATION);
		// The canvas is disabled only when the longer scale tween completes, after the fade has
		// already reached zero.
		DOTween.To(() => appInfoPopup.GetComponent<RectTransform>().localScale, (Vector3 size) => appInfoPopup.GetComponent<RectTransform>().localScale = size, Vector3.one * 0.9f, DURATION + 0.2f).SetEase(Ease.OutCubic).OnComplete(() => {
			appInfo.GetComponent<Canvas>().enabled = false;
		});
	}

	// notification appeal
	public void ShowNotificaitonAppeal() {
		notiAppeal.GetComponent<Canvas>().enabled = true;
		GetComponent<Animator>().SetTrigger(hashShowNotiAppeal);
	}

	public void HideNotificaitonAppeal () {
		GetComponent<Animator>().SetTrigger(hashHideNotiAppeal);
		// The canvas stays enabled for 0.5 seconds so the hide animation can play.
		StartCoroutine(LateNotificationOn());
	}

	IEnumerator LateNotificationOn()
	{
		yield return new WaitForSeconds(0.5f);
		notiAppeal.GetComponent<Canvas>().enabled = false;
	}

	// share/screenshot 
	void TapShareButton() {
		// Both coroutines start in the same frame; Share waits one second before using imagePath,
		// which gives LoadScreenshot time to write the file.
		StartCoroutine(LoadScreenshot());
		StartCoroutine (Share ());
	}

	IEnumerator LoadScreenshot () {
		// ReadPixels has to run after rendering finishes, or it captures an incomplete frame
		// buffer.
		yield return new WaitForEndOfFrame ();

		// get canvas size
		Vector2 canvasSize = GetComponent<RectTransform>().rect.size;
		// unity의 스크린샷 기준은 디바이스의 실제 픽셀
		// 따라서 해당 디바이스의 실제 픽셀을 캔버스의 사이즈로 나누어서 스크린샷 사이즈를 설정해야 한다.
		float resolution = Screen.width / canvasSize.x;
		// resolution is device pixels per canvas unit; a 1080-pixel-wide screen on a 540-unit
		// canvas gives 2. The rect below places the photo's bottom-left corner at canvas width/2 +
		// anchoredPosition.x - pivot.x*width*scale.x (likewise for y), then scales every value by
		// resolution to get screen pixels.
		Debug.Log ("resolution: " + resolution);
		// 캔버스를 캡쳐할 부분에서 그 부분의 실제 크기를 구한다.
		Rect rect = new Rect (canvasSize.x/2 + photoSuccessGO.GetComponent<RectTransform>().anchoredPosition.x - photoSuccessGO.GetComponent<RectTransform>().pivot.x
			* photoSuccessGO.GetComponent<RectTransform>().rect.width * photoSuccessGO.transform.localScale.x,
			canvasSize.y/2 + photoSuccessGO.GetComponent<RectTransform>().anchoredPosition.y -
			photoSuccessGO.GetComponent<RectTransform>().pivot.y*photoSuccessGO.GetComponent<RectTransform>().rect.height*photoSuccessGO.transform.localScale.y,
			photoSuccessGO.GetComponent<RectTransform>().rect.width*photoSuccessGO.transform.localScale.x,
			photoSuccessGO.GetComponent<RectTransform>().rect.height*photoSuccessGO.transform.localScale.y);
		Debug.Log ("rect: (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ")");
		// 텍스쳐 생성
		Texture2D texture = new Texture2D ((int)(rect.width * resolution)-1, (int)(rect.height*resolution)-1);

		// get pixels from screen
		texture.ReadPixels (new Rect(rect.x*resolution+1, rect.y*resolution+1,
			rect.width*resolution-1, rect.height*resolution-1), 0, 0);
		// Apply uploads the pixels read from the screen into the texture before it is encoded.
		texture.Apply ();
		// convert
		byte[] bytes = texture.EncodeToPNG ();
		// The PNG bytes are already in a separate array, so the texture can be destroyed here to
		// release its memory.
		Destroy (texture);
		yield return null;
		// Writes to the same path that imagePath returns, and Share reads from there.
		System.IO.File.WriteAllBytes (Application.persistentDataPath + "/newface.png", bytes);
		yield return null;
	}

	IEnumerator Share () {
		yield return new WaitForSeconds (1f);
		string joinToMember = LocalizationManager.instance.GetLocalizedValue("NEWCOMER_JOINTOMEMBER");
		enemyName = enemyName.ToLower ();
		// The name is lowercased and then its first letter uppercased, so "LION" becomes "Lion"
		// before the join text and hashtag are appended.
		SocialConnector.SocialConnector.Share(enemyName[0].ToString().ToUpper() + enemyName.Substring(1) + joinToMember + " #PARADE", "app.example/share", imagePath);
		yield return null;

		// analytics
		UnityEngine.Analytics.AnalyticsEvent.SocialShare (UnityEngine.Analytics.ShareType.Image, UnityEngine.Analytics.SocialNetwork.None);
	}

	/// <summary>
	/// Has to stay identical to the path written in LoadScreenshot.
	/// </summary>
	string imagePath {
		get {
			return Application.persistentDataPath + "/newface.png";
		}
	}

	/// <summary>
	/// Closes every popup at once. The share photo is hidden only when its canvas is enabled, and
	/// HideAppInfo runs its tweens even if app info is already closed.
	/// </summary>
	public void RemoveAllPopup() {
		successMessage.GetComponent<Canvas>().enabled = false;
		takePicturePopup.GetComponent<Canvas>().enabled = false;
		successPopup.GetComponent<Canvas>().enabled = false;
		failedPopup.GetComponent<Canvas>().enabled = false;
		loginBonus.GetComponent<Canvas>().enabled = false;
		loginPopups.GetComponent<Canvas>().enabled = false;
		coinShopController.HideCoinShop ();
		profileController.HideProfile ();
		if (photoModeController.photoScreenshot.GetComponent<Canvas>().enabled) photoModeController.HideSharePhoto ();
		HideAppInfo ();
	}
}
