/*
 * Drives the settings canvas. Start loads the saved volumes and language into the controls and
 * wires the buttons, sliders and dropdown; the developer tools are wired only in debug builds.
 * Volume changes go straight to the AudioMixer and SaveData. A language change, the tutorial
 * button and the developer reset and unlock buttons all end by reloading scene 0. The cloud-save
 * button reads the PlayerPrefs key saveInGooglePlay, where 0 means signed out, and GPSButtonSignIn
 * keeps its label in step. ShowSetting and HideSetting fade a CanvasGroup over half a second and
 * take camera mode from cameraController and give it back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UniRx;
using UnityEngine.Events;
using TapticPlugin;

public class SettingController : MonoBehaviour
{
	public Slider sliderFX;
	public Slider sliderBGM;
	public Button buttonTwitter;
	public Button buttonMailer;
	public Button buttonReset;
	public Button buttonFull;
	public Button buttonCoin;
	public Button buttonRestore;
	public Button buttonReview;
	public Button buttonAppinfo;
	public Button buttonTutorial;
	public Button buttonGPS;
    public GameObject dummy;
	public Slider sliderLevel;
	public Text textLevel;
	public GameObject cover;
	public GameObject message;
    public AudioMixer audioMixer;
	public CameraController cameraController;
	public Dropdown localizeDropdown;
	public Text textPlayGames;
	public GameObject developerMode;
	public RectTransform contentRect;

	private const string MAIL_ADRESS = "info@mail.example";
	private const string NEW_LINE_STRING = "\n";
	private const string CAUTION_STATEMENT = "---------Please don't delete---------\n";

	public ForceLoginPopup forceLoginPopup;
	public ScreenController screenController;
	public PopupController popupController;
	public BottomBarController bottomBarController;

	private void Start()
	{
		AudioManager audioManager = Camera.main.GetComponent<AudioManager>();
		// Order matters here: the dropdown value is an index into this list, so its entries must
		// match the dropdown's options one for one. IndexOf maps the saved localizeLang string
		// back to that index.
		List<string> localizeLanguages = new List<string>(){"localizeEn", "localizeGr", "localizeFr", "localizeSp", "localizeIt", "localizePr", "localizeRu", "localizeVi", "localizeTh", "localizeChKan", "localizeChHan", "localizeKr", "localizeJa"};
		sliderFX.value = SaveData.GetFloat("volumeSE", 1);
		sliderBGM.value = SaveData.GetFloat("volumeBGM", 1);
		localizeDropdown.value = localizeLanguages.IndexOf(SaveData.GetString("localizeLang", "localizeEn"));


		// The listeners are added after the saved values are set above, so loading them neither
		// writes to the mixer nor saves again. Slider value v maps to decibels as (v - 1) * 60: 1
		// gives 0 dB, 0.5 gives -30 dB and 0 gives -60 dB. The raw slider value is what gets
		// saved.
		sliderFX.onValueChanged.AddListener((float a) => {
			audioMixer.SetFloat("SE", (sliderFX.value - 1) * 60);
			SaveData.SetFloat("volumeSE", sliderFX.value);
		});
		sliderBGM.onValueChanged.AddListener((float a) => {
            audioMixer.SetFloat("BGM", (sliderBGM.value - 1) * 60);
			SaveData.SetFloat("volumeBGM", sliderBGM.value);
		});
		localizeDropdown.onValueChanged.AddListener((int a) => {
			
			ChangeLocalization(localizeLanguages[localizeDropdown.value]);

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn();
		});
		buttonTutorial.onClick.AddListener(() => {
			// Clearing isTutorialDone and reloading scene 0 restarts the game with the tutorial
			// flag unset.
			SaveData.SetInt("isTutorialDone", 0);

			SceneManager.LoadScene(0);
		});
		buttonTwitter.onClick.AddListener(() => {
			Application.OpenURL("https://twitter.com/ExampleGameStudio");

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn();
		});
		buttonMailer.onClick.AddListener(() => {
			string subject = "PARADE!";
            string deviceDescrition = SystemInfo.deviceModel;
            
            // The blank lines come first, so the device, OS and language lines sit at the bottom
            // of the mail body.
            string body = NEW_LINE_STRING + NEW_LINE_STRING + CAUTION_STATEMENT + NEW_LINE_STRING;
			body += "Device   : " + deviceDescrition + NEW_LINE_STRING;
			body += "OS       : " + SystemInfo.operatingSystem + NEW_LINE_STRING;
			body += "Language : " + Application.systemLanguage.ToString() + NEW_LINE_STRING;

			// Subject and body are percent-encoded so their spaces, colons and newlines stay
			// intact inside the mailto URI.
			body = System.Uri.EscapeDataString(body);
			subject = System.Uri.EscapeDataString(subject);
			Application.OpenURL("mailto:" + MAIL_ADRESS + "?subject=" + subject + "&body=" + body);
            
			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn();
		});
		// The bottom bar's back button closes this panel and brings the main screen UI back.
		bottomBarController.tapBackButton.Subscribe(_ => {
			HideSetting();
            screenController.ShowScreenUI();
		});
		buttonAppinfo.onClick.AddListener(() => {
			popupController.ShowAppInfo();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn();
		});
		buttonReview.onClick.AddListener(() => {
			GetComponent<ReviewManager>().RequestReview();

			TapticManager.Impact(ImpactFeedback.Light);
			audioManager.PlayButtonOn();
		});
		// The label is only set once the key has been written; until then the button keeps the
		// text it already has. A stored 0 means signed out, so the label offers sign-in.
		if (PlayerPrefs.HasKey("saveInGooglePlay"))
		{
			if (PlayerPrefs.GetInt("saveInGooglePlay", 0) == 0)
			{
				GPSButtonSignIn(true);
			}
			else
			{
				GPSButtonSignIn(false);
			}
		}

		buttonGPS.onClick.AddListener(() => {
			// A tap while signed out starts a login and raises the cover. A tap while signed in
			// signs out, relabels the button to sign-in and stores 0.
			if(PlayerPrefs.GetInt("saveInGooglePlay",0) == 0)
			{
				SaveToCloud.Login(true, this, forceLoginPopup);
				ShowCover();
			}
			else
			{
				SaveToCloud.SignOut();
                GPSButtonSignIn(true);
                PlayerPrefs.SetInt("saveInGooglePlay", 0);
			}
            audioManager.PlayButtonOn();
		});

		// Restore stays hidden and the cloud-save controls stay shown in every build type.
		buttonRestore.gameObject.SetActive(false);
        dummy.SetActive(true);
		textPlayGames.gameObject.SetActive(true);
		buttonGPS.gameObject.SetActive(true);

		if (Debug.isDebugBuild)
		{
			buttonReset.onClick.AddListener(() => {
				// Wipes all saved data, then reloads scene 0 three frames later through
				// LateLoadScene.
				SaveData.Clear();

				TapticManager.Impact(ImpactFeedback.Light);
                StartCoroutine(LateLoadScene());
			});
			buttonFull.onClick.AddListener(() => {
				// Builds a save in which every monster has owned and shown counts of 2, and every
				// city, kitchen and park building is unlocked and showing. Every id from
				// GetIdPlayersPurchased is stored as purchased and the level is set to 30. It then
				// saves and reloads scene 0. Other fields of each entry keep their stored or
				// default values.
				string[] monsters = Camera.main.GetComponent<ResourceManager>().idMembers;
				for (int i = 0; i < monsters.Length; i++)
				{
					ListItemData itemData = SaveData.GetClass<ListItemData>(monsters[i], new ListItemData());
					itemData.ownedNum = 2;
					itemData.showedNum = 2;

					SaveData.SetClass<ListItemData>(monsters[i], itemData);
				}
				string[] keysCity = Camera.main.GetComponent<ResourceManager>().idBuildingsCity;
				string[] keysKitchen = Camera.main.GetComponent<ResourceManager>().idBuildingsKitchen;
				string[]  keysPark = Camera.main.GetComponent<ResourceManager>().idBuildingsPark;

				string[][] keys = {keysCity, keysKitchen, keysPark};
				for (int j = 0; j < keys.Length; j++)
				{
					for (int i = 0; i < keys[j].Length; i++)
					{
						ListItemData itemData = SaveData.GetClass<ListItemData>(keys[j][i], new ListItemData());
						itemData.isUnlockBuilding = true;
						itemData.isShowingBuilding = true;

						SaveData.SetClass<ListItemData>(keys[j][i], itemData);
					}
				}

				List<string> idPlayersOwned = new List<string>();
				ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();
				for (int i = 0; i < resourceManager.GetIdPlayersPurchased().Length; i++)
				{
					idPlayersOwned.Add(resourceManager.GetIdPlayersPurchased()[i]);
				}

				SaveData.SetList<string>("purchasedCharacter", idPlayersOwned);

				SaveData.SetInt("playerLevel", 30);
				SaveData.Save();
				TapticManager.Impact(ImpactFeedback.Light);
				SceneManager.LoadScene(0);
			});
			buttonCoin.onClick.AddListener(() => {
				// Adds 100000 coins through the reactive CoinOwned value.
				Camera.main.GetComponent<PointManager>().CoinOwned.Value += 100000;

				TapticManager.Impact(ImpactFeedback.Light);
			});

			// The level slider covers levels 0 to 30, with value = level / 30 and level =
			// floor(value * 30), and the text shows level + 1. For example, saved level 14 gives a
			// value of 0.467 and shows 15; dragging to 0.5 gives level 15 and shows 16. The value
			// is set before the listener is added, so opening the panel does not push a level to
			// ChallengeManager.
			textLevel.text = (SaveData.GetInt("playerLevel", 0) + 1).ToString();
			sliderLevel.value = SaveData.GetInt("playerLevel", 0) / 30f;
			sliderLevel.onValueChanged.AddListener((float a) => {
				int level = Mathf.FloorToInt(sliderLevel.value * 30f);
				textLevel.text = (level + 1).ToString();

				Camera.main.GetComponent<ChallengeManager>().reactiveLevel.Value = level;
			});
			
			// The scroll content is 1000 tall with the developer tools and 500 without them.
			contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, 1000);
		}
		else
		{
			developerMode.SetActive(false);

            contentRect.sizeDelta = new Vector2(contentRect.sizeDelta.x, 500);
		}
	}
    public void ShowSetting()
    {
        // The canvas is enabled at alpha 0 and then faded to 1. Camera mode stays off for as long
        // as the panel is open.
        GetComponent<Canvas>().enabled = true;
		cameraController.isCameraMode = false;

        GetComponent<CanvasGroup>().alpha = 0;

        if (PlayerPrefs.HasKey("saveInGooglePlay"))
        {
            if (PlayerPrefs.GetInt("saveInGooglePlay", 0) == 0)
            {
                GPSButtonSignIn(true);
            }
            else
            {
                GPSButtonSignIn(false);
            }
        }

        DOTween.To(() => GetComponent<CanvasGroup>().alpha, size => GetComponent<CanvasGroup>().alpha = size, 1, 0.5f);
    }

    public void HideSetting()
    {
        // Canvas and camera mode are switched back only when the fade reaches 0, so the panel is
        // still drawn during the half-second fade-out.
        DOTween.To(() => GetComponent<CanvasGroup>().alpha, size => GetComponent<CanvasGroup>().alpha = size, 0, 0.5f)
			.OnComplete(() => {
				GetComponent<Canvas>().enabled = false;
				cameraController.isCameraMode = true;
			});
    }
	public void ChangeLocalization(string language)
	{
		// The language is saved before the reload, so Start in the reloaded scene puts the
		// dropdown on it.
		SaveData.SetString("localizeLang", language);

		LocalizationManager.instance.LoadLocalizedText(language);
        StartCoroutine(ResetLocalization());
	}

    private IEnumerator ResetLocalization() 
    {
        // Polls once a frame until LocalizationManager reports that the new text is ready, and
        // only then reloads scene 0.
        while (!LocalizationManager.instance.GetIsReady())
        {
            yield return null;
        }

        SceneManager.LoadScene(0);
    }

    private IEnumerator LateLoadScene() 
    {
        yield return null;
        yield return null;
        yield return null;

        SceneManager.LoadScene(0);
    }

	public void ShowCover()
	{
		cover.SetActive(true);
	}
	public void HideCover()
	{
		cover.SetActive(false);
	}

	public void SuccessRestore()
	{
        SceneManager.LoadScene(0);
	}

    public void GPSButtonSignIn(bool isSignIn)
    {
        // Sets the label to the localized SIGNIN or SIGNOUT text, then has AdjustRectOfShopButton
        // recompute the button's rect for the new text.
        if (isSignIn)
        {
            buttonGPS.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetLocalizedValue("SIGNIN");
        }
        else
        {
            buttonGPS.GetComponentInChildren<Text>().text = LocalizationManager.instance.GetLocalizedValue("SIGNOUT");
        }

        buttonGPS.GetComponent<AdjustRectOfShopButton>().AdjustCoinButtonRect();
    }
}
