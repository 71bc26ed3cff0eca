/*
 * Drives the home screen and the in-game overlay UI. Start wires every Unity Button and UniRx
 * stream to DOTween fades, Canvas toggles, haptic and sound feedback, and passes game-relevant
 * taps on through the public Subject<Unit> fields for other components to handle.
 * isScreenUIShowing and timerHideUI are shared by the touch handler, the show/hide methods and a
 * per-frame loop that fades the home UI out after 5 seconds without a touch. Coroutine handles
 * (gameOverCorutine, delayPointUI, delayChallengeHide) are stopped before being replaced so only
 * one of each runs. Persistent flags and the chosen difficulty (0 to 3) are read and written
 * through SaveData keys.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UniRx;
using TapticPlugin;
using DG.Tweening;

public class ScreenController : MonoBehaviour {

	/// <summary>
	/// Touch positions in screen pixels. Start subscribes to it: each value resets the hide timer,
	/// may bring the home UI back, and closes open menus when the tap lies above the menu's scaled
	/// height.
	/// </summary>
	public Subject<Vector2> screenInteractiveStream = new Subject<Vector2> ();
	/// <summary>
	/// Target x scale of the boss bar, where 1 is full width. BlinkHP grows the bar from 0 to this
	/// value, and ChangeBossHP overwrites it.
	/// </summary>
	public float bossHPRate = 1;

	[SerializeField] public PlayersManager playersManager;
	/// <summary>
	/// Taken from playersManager in Start and replaced on every playerChanged event, so the camera
	/// button and the profile icon act on the current player.
	/// </summary>
	private GameObject player;
	private ResourceManager resourceMAnager;
	private AudioManager audioManager;

	[SerializeField] public Text fps;

	[SerializeField] public GameObject homeUI;
	[SerializeField] public GameObject balloneTutorialBuilding;
	[SerializeField] public GameObject balloneTutorialDifficulty;
	[SerializeField] public Button startButton;
	[SerializeField] public Button memberButton;
	[SerializeField] public Button landscapeButton;
	[SerializeField] public Button buttonSetting;
	[SerializeField] public Button profileButton;
	[SerializeField] public Button cameraButton;
	[SerializeField] public Text point;
	[SerializeField] public Text topPoint;
	[SerializeField] public GameObject timeBonus;
	[SerializeField] public Button earnByAdButton;
	[SerializeField] public GameObject stageInfo;

	[SerializeField] public Button difficultyButton;

	[SerializeField] public GameObject difficulty;
	[SerializeField] public Button easyButton;
	[SerializeField] public Button normalButton;
	[SerializeField] public Button hardButton;
	[SerializeField] public Button extremeButton;

	[SerializeField] public GameObject easySelectedIcons;
	[SerializeField] public GameObject normalSelectedIcons;
	[SerializeField] public GameObject hardSelectedIcons;
	[SerializeField] public GameObject extremeSelectedIcons;
	[SerializeField] public Text difficultyText;

	[SerializeField] public ChallengeController challengeController;

	[SerializeField] public GameObject gameOver;
	[SerializeField] public Button gameoverEndButton;
	[SerializeField] public Button gameoverContinueButton;
	[SerializeField] public Text gameoverSecond;
	/// <summary>
	/// Seconds since the last touch or the last ShowScreenUI or SelectDifficulty. The per-frame
	/// loop hides the home UI once this passes 5.
	/// </summary>
	private float timerHideUI;
	/// <summary>
	/// Also read inside HideScreenUI's completion callback. A ShowScreenUI call during the 0.2 s
	/// fade-out sets it back to true, so the Canvas stays enabled.
	/// </summary>
	private bool isScreenUIShowing = false;
	/// <summary>
	/// Holds the 5-second continue countdown. ShowGameOver builds a fresh iterator each time. Start
	/// assigns an unstarted one so the field already holds a value before the first game over.
	/// </summary>
	private IEnumerator gameOverCorutine;

	[SerializeField] public GameObject resultPopup;

	[SerializeField] public StageSelectController stageSelectController;

	[SerializeField] public GameObject pause;
	[SerializeField] public Button pauseButton;
	[SerializeField] public Button continueButton;
	[SerializeField] public Button retryButton;
	[SerializeField] public Button homeButton;

	[SerializeField] public GameObject chooseCharacterLabel;
	[SerializeField] public Button playTutorialButton;

	[SerializeField] public SettingController settingController;
	[SerializeField] public MenuViewController menuViewControllerLand;
	[SerializeField] public MenuViewController menuViewControllerMember;
	[SerializeField] public GameObject coinShop;
	[SerializeField] public GameObject loginPopup;

	[SerializeField] public GameObject bossHP;
	[SerializeField] public GameObject bossHPBar;
	[SerializeField] public GameObject bossHPBarBackground;

	[SerializeField] public GameObject photoShot;

	[SerializeField] public HUDController hudController;
	[SerializeField] public ProfileController profileController;
	[SerializeField] public CharacterSelectController characterSelectController;
	[SerializeField] public GameObject appInfo;
	[SerializeField] public PopupController popupController;

	void Start () {

		player = playersManager.GetPlayer ();
		playersManager.playerChanged.Subscribe (go => {
			player = go;
		});

		// Captured by the closures below. Its gameState decides whether the start and tutorial
		// buttons and the touch handler do anything.
		var gameManager = Camera.main.GetComponent<GameManager> ();
		resourceMAnager = Camera.main.GetComponent<ResourceManager> ();
		audioManager = Camera.main.GetComponent<AudioManager> ();

		// Kept unstarted here. Only ShowGameOver actually runs a countdown.
		gameOverCorutine = StartTimer ();

		// ボタン経由
		startButton.onClick.AddListener (() => {
			// Taps outside the Idle state are ignored, so tapStartButton is only published from
			// the home screen.
			if (gameManager.gameState.Value == GameState.Idle) {
				TapStartButton ();

				TapticManager.Impact(ImpactFeedback.Light);
				audioManager.PlayButtonPlay ();

				// Once this is 1, ShowScreenUI may show the building hint balloon, but only after
				// the difficulty has been changed at least once.
				if (SaveData.GetInt ("isBalloneBuildingShow", 0) == 0) {
					SaveData.SetInt ("isBalloneBuildingShow", 1);
				}
			}
		});

		memberButton.onClick.AddListener (() => {
			// Opening either menu hides the home UI and slides in the coin bonus badge if its
			// cooldown has run out.
			menuViewControllerMember.ShowMenu (MenuViewController.MenuName.MemberMenu);
			HideScreenUI ();

			ShowTimeBonus ();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		landscapeButton.onClick.AddListener (() => {
			menuViewControllerLand.ShowMenu (MenuViewController.MenuName.LandMenu);
			HideScreenUI ();

			ShowTimeBonus ();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		difficultyButton.onClick.AddListener (() => {
			HideScreenUI ();
			SetActiveDifficulty (true);
			// The panel opens with the stored difficulty highlighted. Stored value 1 (normal) is
			// used when none has been saved.
			SetArrowDifficulty (SaveData.GetInt ("difficulty", 1));

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		easyButton.onClick.AddListener (() => {
			// Indexes 0 to 3 mean easy, normal, hard and extreme, both in SetArrowDifficulty and
			// in the top-score keys read by DelayActivePoint.
			SelectDifficulty(0);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
		normalButton.onClick.AddListener (() => {
			SelectDifficulty(1);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
		hardButton.onClick.AddListener (() => {
			SelectDifficulty(2);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
		extremeButton.onClick.AddListener (() => {
			SelectDifficulty(3);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
			
		// When either menu closes, the home UI comes back after 0.2 s and the bonus badge slides
		// off screen.
		menuViewControllerMember.closeMenuSteram.Subscribe (_ => {
			StartCoroutine (LateShowScreenUI ());
			HideTimeBonus ();
		});
		menuViewControllerLand.closeMenuSteram.Subscribe (_ => {
			StartCoroutine (LateShowScreenUI ());
			HideTimeBonus ();
		});

		// Battle UI
		pauseButton.onClick.AddListener (() => {
			// The battle buttons only publish on their subjects; pausing, retrying and going home
			// are left to the subscribers.
			tapPauseButton.OnNext(Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
		homeButton.onClick.AddListener (() => {
			tapPauseHomeButton.OnNext(Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOff ();
		});
		retryButton.onClick.AddListener (() => {
			tapPauseRetryButton.OnNext (Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonPlay ();
		});
		continueButton.onClick.AddListener (() => {
			tapPauseResumeButton.OnNext(Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOff ();
		});

		gameoverEndButton.onClick.AddListener (() => {
			tapGameOverEndButton.OnNext(Unit.Default);
			// Stopping the countdown keeps triggerGameOverTimeUp from also firing after the player
			// has chosen to end.
			StopCoroutine (gameOverCorutine);
			gameOverCorutine = null;

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});
		gameoverContinueButton.onClick.AddListener (() => {
			TapGameOverContinueButton ();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		// The challenge panel's next tap is passed on through this class's own tapNextButton
		// subject.
		challengeController.tapNextButton.Subscribe (_ => {
			tapNextButton.OnNext (Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		buttonSetting.onClick.AddListener (() => {
			settingController.ShowSetting ();
			HideScreenUI ();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		profileButton.GetComponent<Button> ().onClick.AddListener (() => {
			profileController.ShowProfile();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		cameraButton.GetComponent<Button> ().onClick.AddListener (() => {
			// The camera mode controller is given the player cached above.
			Camera.main.GetComponent<CameraModeController> ().TapObject (player);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn ();
		});

		/// チュートリアル
		playTutorialButton.onClick.AddListener (() => {
			if (gameManager.gameState.Value == GameState.Idle) {
				TapStartButton ();

				TapticManager.Impact(ImpactFeedback.Light);
				audioManager.PlayButtonPlay ();
			}
		});

		// 他のUI
		earnByAdButton.onClick.AddListener (() => {
			// Showing the ad only hides the badge. Coins are granted later, and only when
			// rewardedStream reports the EarnCoin ad, through SuccessWatchAd.
			Camera.main.GetComponent<AdManager> ().ShowAd (AdManager.AdName.EarnCoin);
			HideTimeBonus ();
		});
		var am = Camera.main.GetComponent<AdManager> ();
		am.rewardedStream.Where (n => n == AdManager.AdName.EarnCoin).Subscribe (_ => {
			SuccessWatchAd ();
		});

		// 初期化
		this.difficulty.GetComponent<Canvas> ().enabled = false;
		SetArrowDifficulty (SaveData.GetInt ("difficulty", 1));
		HideScreenUI ();
		// The tutorial button stays visible until isTutorialDone is saved as 1.
		playTutorialButton.gameObject.SetActive (SaveData.GetInt ("isTutorialDone", 0) != 1);

		// 点を検知
		screenInteractiveStream.Subscribe (pos => {

			// Every touch restarts the 5-second hide countdown, including touches that change
			// nothing else.
			timerHideUI = 0f;

			// ホーム画面orメニュー画面
			if (gameManager.gameState.Value == GameState.Idle &&
				SaveData.GetInt ("isTutorialDone", 0) == 1 &&
				!loginPopup.GetComponent<Canvas> ().enabled &&
				!coinShop.GetComponent<Canvas> ().enabled &&
				!menuViewControllerLand.IsShowingMenu () &&
				!menuViewControllerMember.IsShowingMenu () &&
				!settingController.gameObject.GetComponent<Canvas> ().enabled &&
				!photoShot.GetComponent<Canvas> ().enabled
			) {
				// Runs only in Idle, after the tutorial, and when no login, coin shop, menu,
				// setting or photo overlay is open. The difficulty panel's fade-out also calls
				// ShowScreenUI on completion, so the home UI is asked to show twice.
				StartCoroutine (LateShowScreenUI ());
				SetActiveDifficulty (false);
			}
			// メニュー
			if (menuViewControllerLand.IsShowingMenu () || menuViewControllerMember.IsShowingMenu ()) {
				// Taps are not treated as outside the menu while the stage select or coin shop
				// sits on top of it.
				if (!stageSelectController.gameObject.GetComponent<Canvas> ().enabled &&
					!coinShop.GetComponent<Canvas> ().enabled) {
					// メニューの下をタップしたときにメニュー閉じる
					if (pos.y > menuViewControllerLand.gameObject.GetComponent<RectTransform> ().sizeDelta.y * GetComponentInParent<CanvasScaler>().scaleFactor) {
						// The threshold is the menu height converted to screen pixels. For
						// example, sizeDelta.y 600 with scaleFactor 1.5 gives 900, so a tap at y =
						// 1000 closes both menus, whichever was open.
						menuViewControllerLand.CloseMenu ();
						menuViewControllerMember.CloseMenu ();
						HideTimeBonus ();
						StartCoroutine (LateShowScreenUI ());
					}
				}
			}
		});

		var tm = Camera.main.GetComponent<TouchManager> ();
		// The back key closes only the first open overlay in this order and ignores the rest. In
		// battle it opens pause or resumes from it. On the result screen it acts as the home
		// button. With nothing open the app quits.
		tm.tapBackKeyStream.Subscribe (_ => {
			audioManager.PlayButtonOff ();

			if (coinShop.GetComponent<Canvas> ().enabled) {
				coinShop.GetComponent<CoinShopController> ().HideCoinShop ();
			} else if (stageSelectController.gameObject.GetComponent<Canvas> ().enabled) {
				stageSelectController.HideStageSelect ();
			} else if (characterSelectController.gameObject.GetComponent<Canvas> ().enabled) {
				characterSelectController.HideCharacterSelect ();
			} else if (appInfo.GetComponent<Canvas> ().enabled) {
				popupController.HideAppInfo ();
			} else if (settingController.gameObject.GetComponent<Canvas> ().enabled) {
				settingController.HideSetting ();
				StartCoroutine (LateShowScreenUI ());
			} else if (photoShot.GetComponent<Canvas> ().enabled) {
				Camera.main.GetComponent<CameraModeController>().TapBackButton();
				StartCoroutine (LateShowScreenUI ());
			} else if (menuViewControllerLand.IsShowingMenu ()) {
				menuViewControllerLand.CloseMenu ();
				StartCoroutine (LateShowScreenUI ());
			} else if (menuViewControllerMember.IsShowingMenu ()) {
				menuViewControllerMember.CloseMenu ();
				StartCoroutine (LateShowScreenUI ());
			} else if (profileController.gameObject.GetComponent<Canvas> ().enabled) {
				profileController.HideProfile ();
				StartCoroutine (LateShowScreenUI ());
			} else if (pauseButton.gameObject.GetComponent<Canvas> ().enabled) {
				tapPauseButton.OnNext(Unit.Default);
			} else if (pause.GetComponent<Canvas> ().enabled) {
				tapPauseResumeButton.OnNext (Unit.Default);
			} else if (resultPopup.GetComponent<ResultController>().resultButtons.GetComponent<Canvas>().enabled) {
				resultPopup.GetComponent<ResultController> ().HomeButton ();
			} else {
				Application.Quit ();
			}
		});

		// 表示と非表示の時間管理
		Observable.EveryUpdate ()
			.Subscribe (_ => {
				// Shows the reciprocal of the last frame time; for example, deltaTime 0.016
				// displays 62.5.
				fps.text = string.Format ("fps: {0}", 1f / Time.deltaTime);
				timerHideUI += Time.deltaTime;
				// The check runs every frame, so the UI hides on the first frame after 5 s without
				// a touch. AddTo ends the subscription when this GameObject is destroyed.
				if (timerHideUI > 5f && isScreenUIShowing) {
					HideScreenUI ();
				}
			})
			.AddTo (this.gameObject);
	}

	IEnumerator LateShowScreenUI() {
		// Waits 0.2 s, the same length as the fade tweens in this class, before showing the home
		// UI.
		yield return new WaitForSeconds (0.2f);
		ShowScreenUI ();
	}

	void TapStartButton() {
		// Shared by the start and tutorial buttons. It publishes the start, fades the home UI out
		// and fades the tutorial button away.
		tapStartButton.OnNext (Unit.Default);
		HideScreenUI ();
		SetActiveTutorialButton (false);
	}

	// ----------
	// PUBLIC
	// ----------
	public Subject<Unit> tapStartButton = new Subject<Unit> ();

	public void ShowScreenUI() {
		// The Canvas is enabled before the fade so the alpha tween is visible while it runs.
		homeUI.GetComponent<Canvas> ().enabled = true;
		isScreenUIShowing = true;

		// どの建築物と購入できるか
		bool showBalloneCan = false;
		// A building counts as affordable when it is still locked and its cost is strictly below
		// the owned coins. Cost 500 with 500 coins shows no balloon. Ids with no saved entry fall
		// back to a new ListItemData.
		var keys = resourceMAnager.GetIdBuildings ();
		SetArrowDifficulty (SaveData.GetInt ("difficulty", 1));
		for (int i = 0; i < keys.Length; i++) {
			var d = SaveData.GetClass<ListItemData> (keys [i], new ListItemData ());
			if (!d.isUnlockBuilding && d.cost < Camera.main.GetComponent<PointManager>().CoinOwned.Value) {
				showBalloneCan = true;
			}
		}

		hudController.SetActiveProfileIcon (true, player);

		// Hint priority: the difficulty hint until the difficulty has been changed once, then the
		// building hint if it has been enabled and something is affordable, otherwise neither.
		if (SaveData.GetInt ("changedDifficulty", 0) == 0) {
			balloneTutorialDifficulty.SetActive (true);
			balloneTutorialBuilding.SetActive (false);
		} else if (SaveData.GetInt ("isBalloneBuildingShow", 0) == 1) {
			balloneTutorialDifficulty.SetActive (false);
			balloneTutorialBuilding.SetActive (showBalloneCan);
		} else {
			balloneTutorialDifficulty.SetActive (false);
			balloneTutorialBuilding.SetActive (false);
		}

		// The fade starts from the current alpha, so a show that interrupts a fade-out continues
		// from where that fade stopped.
		DOTween.To (() => {
			return homeUI.GetComponent<CanvasGroup> ().alpha;
		}, (float size) => {
			homeUI.GetComponent<CanvasGroup> ().alpha = size;
		}, 1, 0.2f).SetEase (Ease.Linear);

		timerHideUI = 0f;
	}

	/// <summary>
	/// Only alpha fades here. The Canvas is switched off after 0.2 s, and only if no ShowScreenUI
	/// ran in the meantime.
	/// </summary>
	public void HideScreenUI() {
		isScreenUIShowing = false;

		hudController.SetActiveProfileIcon (false, player);

		DOTween.To (() => {
			return homeUI.GetComponent<CanvasGroup> ().alpha;
		}, (float size) => {
			homeUI.GetComponent<CanvasGroup> ().alpha = size;
		}, 0, 0.2f).SetEase (Ease.Linear).OnComplete (() => {
			homeUI.GetComponent<Canvas> ().enabled = isScreenUIShowing;
		});
	}

	// 難易度設定
	void SetActiveDifficulty(bool isActive) {
		// When showing, the Canvas is enabled at once and alpha starts at 0. When hiding, alpha is
		// set to 1. Either way the fade begins after a 0.2 s delay, and closing the panel reopens
		// the home UI when the fade completes.
		if (isActive) {
			difficulty.GetComponent<Canvas> ().enabled = isActive;
		}
		difficulty.GetComponent<CanvasGroup> ().alpha = isActive ? 0 : 1;
		float alpha = isActive ? 1 : 0;
		DOTween.To (() => {
			return difficulty.GetComponent<CanvasGroup> ().alpha;
		}, (float size) => {
			difficulty.GetComponent<CanvasGroup> ().alpha = size;
		}, alpha, 0.2f).SetDelay(0.2f).SetEase (Ease.Linear).OnComplete(() => {
			difficulty.GetComponent<Canvas> ().enabled = isActive;
			if (!isActive) {
				ShowScreenUI ();
			}
		});

		// フラグ
		if (SaveData.GetInt ("changedDifficulty", 0) == 0 && isActive) {
			SaveData.SetInt ("changedDifficulty", 1);
		}
	}

	// 「キャラをタップ」ラベル
	public void SetActiveChooseCharacterLabel(bool isActive) {
		// Fades over 1 s. The completion sets enabled to isActive, so the Canvas is switched off
		// only when hiding.
		if (isActive) {
			chooseCharacterLabel.GetComponent<Canvas> ().enabled = isActive;
		}
		float alpha = isActive ? 1 : 0;
		DOTween.To (() => {
			return chooseCharacterLabel.GetComponent<CanvasGroup> ().alpha;
		}, (float size) => {
			chooseCharacterLabel.GetComponent<CanvasGroup> ().alpha = size;
		}, alpha, 1).OnComplete(() => {
			chooseCharacterLabel.GetComponent<Canvas> ().enabled = isActive;
		});
	}

	// チュートリアルボタン
	public void SetActiveTutorialButton(bool isActive) {
		// The Canvas is turned on before fading in and turned off only after a fade-out finishes.
		if (isActive) {
			playTutorialButton.gameObject.GetComponent<Canvas> ().enabled = true;
		}
		float alpha = isActive ? 1 : 0;
		DOTween.To (() => {
			return playTutorialButton.gameObject.GetComponent<CanvasGroup> ().alpha;
		}, (float size) => {
			playTutorialButton.gameObject.GetComponent<CanvasGroup> ().alpha = size;
		}, alpha, 1f).OnComplete(() => {
			if (!isActive) {
				playTutorialButton.gameObject.GetComponent<Canvas> ().enabled = false;
			}
		});
	}

	/// <summary>
	/// Sets the starting alpha at once and refreshes the top score for the stored difficulty, then
	/// waits sec seconds and fades over 0.5 s. The tween uses id 0 so SetActiveBattleUI can kill
	/// it. A difficulty outside 0 to 3 shows a top score of 0.
	/// </summary>
	IEnumerator DelayActivePoint(bool isActive, float sec) {
		point.gameObject.GetComponent<CanvasGroup> ().alpha = isActive ? 0 : 1;
		if (isActive) {
			point.gameObject.GetComponent<Canvas> ().enabled = true;
		}

		// ハイスコア
		var topScore = 0;
		if (SaveData.GetInt("difficulty", 1) == 0) {
			topScore = SaveData.GetInt ("topScoreEasy", 0);
		} else if (SaveData.GetInt("difficulty", 1) == 1) {
			topScore = SaveData.GetInt ("topScoreNormal", 0);
		} else if (SaveData.GetInt("difficulty", 1) == 2) {
			topScore = SaveData.GetInt ("topScoreHard", 0);
		} else if (SaveData.GetInt("difficulty", 1) == 3) {
			topScore = SaveData.GetInt ("topScoreExtreme", 0);
		}
		// The localized "TOP" label and the score are joined with a space.
		topPoint.text = LocalizationManager.instance.GetLocalizedValue("TOP") + " " + topScore.ToString ();

		yield return new WaitForSeconds (sec);

		float alpha = isActive ? 1 : 0;
		DOTween.To (() => {
			return point.gameObject.GetComponent<CanvasGroup> ().alpha;
		}, (float a) => {
			point.gameObject.GetComponent<CanvasGroup> ().alpha = a;
		}, alpha, 0.5f).SetId(0).OnComplete(() => {
			if (!isActive) {
				point.gameObject.GetComponent<Canvas> ().enabled = false;
			}
		});
	}

	public void UpdatePoint(int _point) {
		point.text = _point.ToString ();
	}

	public void ShowTimeBonus() {
		var timeSpan = Camera.main.GetComponent<TimeManager> ().GetTimeToGetCoinAd ();
		// A negative time left until the coin ad means the cooldown is over, so the badge is
		// offered.
		var canGetTime = timeSpan < System.TimeSpan.FromSeconds (0);

		if (canGetTime) {
			var coinRect = timeBonus.GetComponent<RectTransform> ();
			var w = coinRect.sizeDelta.x;
			// After 0.5 s the badge slides to x = 52, waits 5 s, then slides to width + 52. For
			// example, width 200 hides it at x = 252. Both y targets are taken when the sequence
			// is built.
			var seq = DOTween.Sequence();
			seq.Append(
				DOTween.To (() => {
					return coinRect.anchoredPosition;
				}, (Vector2 pos) => {
					coinRect.anchoredPosition = pos;
				}, new Vector2(52, coinRect.anchoredPosition.y), 0.5f).SetDelay(0.5f).SetEase(Ease.OutCubic)
			);
			seq.Append(
				DOTween.To (() => {
					return coinRect.anchoredPosition;
				}, (Vector2 pos) => {
					coinRect.anchoredPosition = pos;
				}, new Vector2(w + 52, coinRect.anchoredPosition.y), 0.5f).SetDelay(5).SetEase(Ease.OutCubic)
			);
		}
	}
	/// <summary>
	/// Slides the badge to width + 52 over 1 s from wherever it currently is.
	/// </summary>
	public void HideTimeBonus() {
		var coinRect = timeBonus.GetComponent<RectTransform> ();
		var w = coinRect.sizeDelta.x;
		var seq = DOTween.Sequence();
		seq.Append(
			DOTween.To (() => {
				return coinRect.anchoredPosition;
			}, (Vector2 pos) => {
				coinRect.anchoredPosition = pos;
			}, new Vector2(w + 52, coinRect.anchoredPosition.y), 1).SetEase(Ease.OutCubic)
		);
	}

	/// <summary>
	/// Kept so DefaultScreenMode can kill the running slide sequence.
	/// </summary>
	Sequence stageInfoSeq;
	public void ShowStageInfo() {
		// The banner starts off screen at -w - 44, waits 1 s and slides to -44 in 0.5 s. It stays
		// 3.5 s, then slides back and disables its Canvas. For example, w = 300 moves it from -344
		// to -44.
		var stageInfoRect = stageInfo.GetComponent<RectTransform> ();
		var w = stageInfoRect.sizeDelta.x;
		stageInfoRect.anchoredPosition = new Vector2(-w -44, stageInfoRect.anchoredPosition.y);
		stageInfoRect.GetComponent<Canvas>().enabled = true;
		stageInfo.GetComponent<StageInfoController>().SetText();
		stageInfoSeq = DOTween.Sequence();
		stageInfoSeq.Append(
			DOTween.To (() => {
				return stageInfoRect.anchoredPosition;
			}, (Vector2 pos) => {
				stageInfoRect.anchoredPosition = pos;
			}, new Vector2(-44, stageInfoRect.anchoredPosition.y), 0.5f).SetDelay(1).SetEase(Ease.OutCubic)
		);
		stageInfoSeq.Append(
			DOTween.To (() => {
				return stageInfoRect.anchoredPosition;
			}, (Vector2 pos) => {
				stageInfoRect.anchoredPosition = pos;
			}, new Vector2(-w -44, stageInfoRect.anchoredPosition.y), 0.5f).SetDelay(3.5f).SetEase(Ease.OutCubic).OnComplete(() => {
				stageInfoRect.GetComponent<Canvas>().enabled = false;
			})
		);
	}

	// 画面デフォルトに戻す
	public void DefaultScreenMode() {

		// Puts every panel this class manages back into its hidden state. MoveUpForBossHP at the
		// end undoes the shift that ShowBossHP applies to the challenge panel.
		settingController.HideSetting ();
		menuViewControllerLand.CloseMenu ();
		menuViewControllerMember.CloseMenu ();
		HideTimeBonus ();
		stageSelectController.HideStageSelect ();
		HideScreenUI ();
		SetActiveBattleUI (false);
		pauseButton.gameObject.GetComponent<Canvas> ().enabled = false;
		pause.GetComponent<Canvas> ().enabled = false;
		HideResult ();

		difficulty.GetComponent<Canvas> ().enabled = false;
		bossHP.GetComponent<Canvas> ().enabled = false;

		// Killing the sequence stops a pending slide-out. Its OnComplete does not run, so the
		// Canvas is disabled directly below.
		stageInfoSeq.Kill ();
		stageInfo.GetComponent<Canvas> ().enabled = false;
		photoShot.GetComponent<Canvas> ().enabled = false;
		challengeController.MoveUpForBossHP();
	}

	// ポーズボタン
	public Subject<Unit> tapPauseButton = new Subject<Unit>();

	// ゲームオーバー
	public void ShowGameOver() {
		gameOver.GetComponent<Canvas> ().enabled = true;
		// A finished IEnumerator cannot be restarted, so each game over builds a new countdown.
		gameOverCorutine = StartTimer ();
		// The pause button is hidden while the game-over panel shows. HideGameOver brings it back.
		HidePauseButton ();
		StartCoroutine (gameOverCorutine);
	}
	void TapGameOverContinueButton() {
		// Requests the retry ad and stops the countdown, so triggerGameOverTimeUp does not fire
		// while the ad plays.
		Camera.main.GetComponent<AdManager>().ShowAd(AdManager.AdName.RetryGame);
		StopCoroutine (gameOverCorutine);
		gameOverCorutine = null;
	}
	public void HideGameOver() {
		gameOver.GetComponent<Canvas> ().enabled = false;
		ShowPauseButton ();
	}

	// ポーズボタン
	public void ShowPauseButton() {
		pauseButton.gameObject.GetComponent<Canvas> ().enabled = true;
	}
	public void HidePauseButton() {
		pauseButton.gameObject.GetComponent<Canvas> ().enabled = false;
	}

	// コンティニューするかの5秒タイマー
	IEnumerator StartTimer () {
		// Shows 5, 4, 3, 2, 1, one second each. After about 5 s it closes the panel and publishes
		// triggerGameOverTimeUp.
		for (int i = 5; i > 0; i--) {
			gameoverSecond.text = i.ToString ();
			yield return new WaitForSeconds (1f);
		}

		// 5秒おわった時
		gameOver.GetComponent<Canvas> ().enabled = false;
		triggerGameOverTimeUp.OnNext (Unit.Default);
	}

	// リザルトポップアップ
	public void ShowResult(int memberNum, int[] eachRateNum, int coinNum, int trickPoint) {
		resultPopup.GetComponent<ResultController> ().ShowResult (memberNum, eachRateNum, coinNum, trickPoint);
	}
	public void HideResult() {
		resultPopup.GetComponent<ResultController> ().HideResult ();
	}

	// ポーズ
	public void ShowPause() {
		pause.GetComponent<Canvas> ().enabled = true;
		pauseButton.gameObject.GetComponent<Canvas> ().enabled = false;
		// Pausing also lists the current challenges. HidePause hides them again through
		// HideChallengeUI.
		Camera.main.GetComponent<ChallengeManager> ().ShowChallenges ();

		// 横向きの時だけ点を表示・非表示切り替える
		if (Screen.width > Screen.height) {
			if (delayPointUI != null) {
				StopCoroutine (delayPointUI);
			}
			delayPointUI = DelayActivePoint (false, 0);
			StartCoroutine (delayPointUI);
		}
	}
	public void HidePause() {
		pause.GetComponent<Canvas> ().enabled = false;
		pauseButton.gameObject.GetComponent<Canvas> ().enabled = true;
		HideChallengeUI ();
	}

	// リトライボタン
	public Subject<Unit> tapPauseRetryButton = new Subject<Unit>();
	// ゲームに戻るボタン
	public Subject<Unit> tapPauseResumeButton = new Subject<Unit>();
	public Subject<Unit> tapPauseHomeButton = new Subject<Unit>();

	// ゲームオーバーの時
	public Subject<Unit> tapGameOverEndButton = new Subject<Unit>();
	public Subject<Unit> tapGameOverContinueButton = new Subject<Unit>();
	public Subject<Unit> triggerGameOverTimeUp = new Subject<Unit>();

	// チャレンジ
	public void ClearChallenge(string text) {
		challengeController.ClearChallenge(text);
	}

	/// <summary>
	/// Shared by ShowPause and SetActiveBattleUI. Stopping the old coroutine before starting a new
	/// one keeps an earlier delayed fade from overriding a later call.
	/// </summary>
	IEnumerator delayPointUI;

	// 「あそぶ」ボタン, ポイント表示
	public void SetActiveBattleUI(bool isActive, float pointTime = 0f) {

		// Kills tweens with id 0, the score fade, without completing them. Their OnComplete does
		// not run, so a stopped fade-out cannot disable the score Canvas after a show.
		DOTween.Kill(0, false);
		if (delayPointUI != null) {
			StopCoroutine (delayPointUI);
		}
		delayPointUI = DelayActivePoint (isActive, pointTime);
		StartCoroutine (delayPointUI);

		// The pause button appears with the battle UI and disappears with it.
		pauseButton.GetComponent<Canvas> ().enabled = isActive;
	}

	// チャレンジ表示・非表示
	IEnumerator delayChallengeHide;
	/// <summary>
	/// Showing without auto-hide cancels any pending DelayHideUI, so the panel stays until
	/// HideChallengeUI runs.
	/// </summary>
	public void ShowChallengeUI(string[] text, bool[] isCleared) {
		challengeController.ShowChallenge (text, isCleared);
		if (delayChallengeHide != null) {
			StopCoroutine (delayChallengeHide);
		}
		delayChallengeHide = null;
	}
	public void HideChallengeUI() {
		challengeController.HideChallenge ();
		if (delayChallengeHide != null) {
			StopCoroutine (delayChallengeHide);
		}
		delayChallengeHide = null;
	}
	/// <summary>
	/// Shows the challenges, then hides them after 24 sixteenth beats (6 beats). Were TimePer16Beat
	/// 0.125 s, that would be 3 s. Calling it again restarts the wait.
	/// </summary>
	public void ShowAndHideChallengeUI(string[] text, bool[] isCleared) {
		challengeController.ShowChallenge (text, isCleared);
		if (delayChallengeHide != null) {
			StopCoroutine (delayChallengeHide);
		}
		delayChallengeHide = DelayHideUI ();
		StartCoroutine (delayChallengeHide);
	}
	IEnumerator DelayHideUI() {
		yield return new WaitForSeconds (GameManager.TimePer16Beat * 24);
		challengeController.HideChallenge ();
	}

	// クリアし終わった
	public void ShowClearAll(string[] currentLabel, string[] nextLabel, int level) {
		challengeController.ClearAll (currentLabel, nextLabel, level);
	}

	// 範囲判定
	bool CheckOver(Button button, Vector2 pt) {
		// True when the screen point lies inside the button's rectangle. It is tested without a
		// camera argument.
		var b = button.gameObject.GetComponent<RectTransform> ();
		return RectTransformUtility.RectangleContainsScreenPoint (b, pt);
	}

	// 難易度を選択
	void SelectDifficulty(int index) {
		// Highlights and saves the choice, closes the panel (which reopens the home UI), and
		// restarts the hide timer.
		SetArrowDifficulty (index);
		SaveData.SetInt ("difficulty", index); 
		SetActiveDifficulty (false);
		timerHideUI = 0f;
	}

	void SetArrowDifficulty(int index) {

		// An index outside 0 to 3 leaves the text unchanged and every selection icon off.
		if (index == 0) {
			difficultyText.text = LocalizationManager.instance.GetLocalizedValue ("DIIFFICULTY_EASY");
		} else if (index == 1) {
			difficultyText.text = LocalizationManager.instance.GetLocalizedValue ("DIIFFICULTY_NORMAL");
		} else if (index == 2) {
			difficultyText.text = LocalizationManager.instance.GetLocalizedValue ("DIIFFICULTY_HARD");
		} else if (index == 3) {
			difficultyText.text = LocalizationManager.instance.GetLocalizedValue ("DIIFFICULTY_EXTREME");
		}

		easySelectedIcons.SetActive (false);
		normalSelectedIcons.SetActive (false);
		hardSelectedIcons.SetActive (false);
		extremeSelectedIcons.SetActive (false);

		if (index == 0) {
			easySelectedIcons.SetActive (true);
		} else if (index == 1) {
			normalSelectedIcons.SetActive (true);
		} else if (index == 2) {
			hardSelectedIcons.SetActive (true);
		} else if (index == 3) {
			extremeSelectedIcons.SetActive (true);
		}
	}

	// ボス
	public void ShowBossHP() {
		// The challenge panel moves down to make room for the boss bar. HideBossHP and
		// DefaultScreenMode move it back up.
		StartCoroutine (BlinkHP ());
		challengeController.MoveDownForBossHP ();
	}
	IEnumerator BlinkHP() {
		this.bossHP.GetComponent<Canvas> ().enabled = true;
		// The background is reset to full scale because HideBossHP shrinks it to 0.
		bossHPBarBackground.transform.localScale = Vector3.one;
		bossHPBar.transform.localScale = new Vector3 (0, 1, 1);
		// The bar grows from 0 to bossHPRate over 1 s. After that the Canvas blinks off and on
		// twice at 0.1 s steps and ends visible.
		bossHPBar.transform.DOScale (new Vector3(bossHPRate, 1, 1), 1).SetEase (Ease.InOutCubic);

		yield return new WaitForSeconds (0.9f + 0.1f);
		this.bossHP.GetComponent<Canvas> ().enabled = false;
		yield return new WaitForSeconds (0.1f);
		this.bossHP.GetComponent<Canvas> ().enabled = true;
		yield return new WaitForSeconds (0.1f);
		this.bossHP.GetComponent<Canvas> ().enabled = false;
		yield return new WaitForSeconds (0.1f);
		this.bossHP.GetComponent<Canvas> ().enabled = true;
	}
	public void ChangeBossHP(float rate) {
		bossHPRate = rate;
		// Records the new rate and tweens the bar to it over 0.5 s.
		bossHPBar.transform.DOScale (new Vector3(rate, 1, 1), 0.5f);
	}
	public void HideBossHP() {
		// The background shrinks to zero width in 0.2 s. Only then is the Canvas disabled and the
		// challenge panel moved back up.
		bossHPBarBackground.transform.DOScale (new Vector3(0, 1, 1), 0.2f).OnComplete(() => {
			this.bossHP.GetComponent<Canvas> ().enabled = false;
			challengeController.MoveUpForBossHP ();
		});
	}

	// 広告
	void SuccessWatchAd() {
		// The reward of 1000 coins goes through the CoinOwned reactive value. Saving the time
		// starts the cooldown that ShowTimeBonus checks.
		Camera.main.GetComponent<PointManager>().CoinOwned.Value += 1000;

		// タイマーを動作
		Camera.main.GetComponent<TimeManager> ().SaveGetCoinAdTime();
	}

	public Subject<Unit> tapNextButton = new Subject<Unit> ();

	//タイムアタでしか使われないけど、写真を採取しているときは入っちゃいけないので
	public bool EnablePauseButton() {
		// Reports whether the pause button's Canvas is on. ShowGameOver, ShowPause and
		// DefaultScreenMode turn it off; ShowPause is the only one of these that shows the pause
		// panel.
		return pauseButton.gameObject.GetComponent<Canvas>().enabled;
	}
}
