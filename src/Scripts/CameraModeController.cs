/*
 * Runs the game's photo mode. A tapped object arrives on touchUpStream and is acted on only when
 * the game is idle, no menu or difficulty canvas is open and the tutorial is done; the camera then
 * zooms to the object and the photo-shot canvas fades in. The shot button captures the screen into
 * a texture and saves it as a PNG in persistent storage. It then shows the capture in a popup
 * sized to fit above the photo-shot bar. Closing the popup returns to the photo-shot canvas after
 * a short delay, and sharing later sends the saved file to SocialConnector.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TapticPlugin;
using System.IO;
using SocialConnector;
using UnityEngine.Analytics;

public class CameraModeController : MonoBehaviour
{
    public GameObject photoShot;
    public Button backButton;
    public Button shotButton;
    public Image photo;
    public ScreenController screenController;
    public PopupController popupController;
    public GameObject photoScreenshot;
    public Button closeButton;
    public Button shareButton;
    public HUDController hudController;
    /// <summary>
    /// Set by ShowPhotoShot and cleared by HidePhotoShot, so repeated taps do not restart the
    /// fade-in.
    /// </summary>
    private bool isPhotoMode;

    /// <summary>
    /// Every capture overwrites this one file, and Share reads it back from here.
    /// </summary>
    private string imagePath => Application.persistentDataPath + "/screenshot.png";

    /// <summary>
    /// Kept between shots so that ShowPhoto can build its sprite from it and the next capture can
    /// destroy it.
    /// </summary>
    private Texture2D photoTexture;

    /// <summary>
    /// Objects pushed here are tap targets; the filter set up in Start decides whether TapObject
    /// runs for each one.
    /// </summary>
    public Subject<GameObject> touchUpStream = new Subject<GameObject>();

    /// <summary>
    /// Trigger names are hashed once so that SetTrigger does not look the strings up on every call.
    /// </summary>
    private int hashShowScreenshot = Animator.StringToHash("ShowScreenshot");
    private int hashHideScreenshot = Animator.StringToHash("HideScreenshot");

    // Start is called before the first frame update
    void Start()
    {
        GameManager gameMangager = GetComponent<GameManager>();

        // The filter is checked again for each emitted object, so state that changes after Start,
        // such as an open menu or a later tutorial completion, is respected.
        touchUpStream
            .Where(
                _ => gameMangager.gameState.Value == GameState.Idle &&
                    !GetComponent<CameraController>().isMenuOpen &&
                    !screenController.difficulty.GetComponent<Canvas>().enabled &&
                    SaveData.GetInt("isTutorialDone", defaultValue: 0) == 1
            )
            .Subscribe(go => TapObject(go));

        shotButton.onClick.AddListener(
            () =>
            {
                TapShotButton();
                TapticManager.Impact(ImpactFeedback.Light);
            }
        );
        backButton.onClick.AddListener(
            () =>
            {
                TapBackButton();
                TapticManager.Impact(ImpactFeedback.Light);
                Camera.main.GetComponent<AudioManager>().PlayButtonOff();
            }
        );
        closeButton.onClick.AddListener(
            () =>
            {
                TapCloseButton();
                TapticManager.Impact(ImpactFeedback.Light);
                Camera.main.GetComponent<AudioManager>().PlayButtonOff();
            }
        );
        shareButton.onClick.AddListener(
            () =>
            {
                TapShareButton();
                TapticManager.Impact(ImpactFeedback.Light);
                Camera.main.GetComponent<AudioManager>().PlayButtonOn();
            }
        );
    }

    public void TapObject(GameObject go)
    {
        GetComponent<CameraController>().ZoomForPhoto(go);
        hudController.ShowFinder(go);
        // While already in photo mode, a new tap only re-zooms and moves the finder, without
        // fading the canvas in again.
        if (!isPhotoMode)
        {
            ShowPhotoShot();
        }
    }

    private void TapShotButton()
    {
        // The photo-shot canvas is turned off before the end-of-frame capture, so its buttons do
        // not appear in the screenshot.
        photoShot.GetComponent<Canvas>().enabled = false;
        Camera.main.GetComponent<AudioManager>().PlayShutter();
        StartCoroutine(LoadScreenshot());
    }

    public void TapBackButton()
    {
        GetComponent<CameraController>().IdleMode();
        HidePhotoShot();
    }

    private void TapCloseButton()
    {
        HideSharePhoto();
    }

    private IEnumerator LateClose()
    {
        // This waits half a second so the HideScreenshot animation can play before the popup
        // canvas is switched off.
        yield return new WaitForSeconds(.5f);

        photoScreenshot.GetComponent<Canvas>().enabled = false;
        ShowPhotoShot();
    }

    public void TapShareButton()
    {
        StartCoroutine(Share());
    }
    public void HideSharePhoto()
    {
        popupController.GetComponent<Animator>().SetTrigger(hashHideScreenshot);
        StartCoroutine(LateClose());
    }

    public void ShowPhotoShot()
    {
        isPhotoMode = true;

        screenController.HideScreenUI();
        photoShot.GetComponent<Canvas>().enabled = true;
        photoShot.GetComponent<CanvasGroup>().alpha = 0;
        // Alpha is reset to 0 just above, so this always fades linearly from 0 to 1 over 0.2
        // seconds.
        DOTween.To(() => photoShot.GetComponent<CanvasGroup>().alpha, a => photoShot.GetComponent<CanvasGroup>().alpha = a, 1, 0.2f)
            .SetEase(Ease.Linear);
    }

    public void HidePhotoShot()
    {
        isPhotoMode = false;

        // Screen UI comes back and the canvas is disabled only when the fade finishes, so the
        // fade-out stays visible.
        DOTween.To(() => photoShot.GetComponent<CanvasGroup>().alpha, a => photoShot.GetComponent<CanvasGroup>().alpha = a, 0, 0.2f)
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                screenController.ShowScreenUI();
                photoShot.GetComponent<Canvas>().enabled = false;
            });
    }


    private IEnumerator LoadScreenshot()
    {
        // ReadPixels needs the finished frame, so the capture waits until rendering of the current
        // frame has ended.
        yield return new WaitForEndOfFrame();

        // The previous capture is freed before it is replaced, so textures do not build up over
        // repeated shots.
        Destroy(photoTexture);
        photoTexture = new Texture2D(Screen.width, Screen.height);
        photoTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        photoTexture.Apply();

        byte[] bytes = photoTexture.EncodeToPNG();
        File.WriteAllBytes(imagePath, bytes);

        yield return new WaitForSeconds(0.1f);

        ShowPhoto();
    }

    private void ShowPhoto()
    {
        photoShot.GetComponent<Canvas>().enabled = false;

        Sprite sprite = Sprite.Create(photoTexture, new Rect(0, 0, photoTexture.width, photoTexture.height), Vector2.zero);
        photo.sprite = sprite;

        // This is the height left for the photo in canvas units: screen height divided by the
        // scaler, minus the photo-shot bar. For example, 1920 px at scale 2 with a 200-unit bar
        // gives 960 − 200 = 760.
        float px = Screen.height / photo.GetComponentInParent<CanvasScaler>().scaleFactor - photoShot.GetComponent<RectTransform>().sizeDelta.y;

        // The width keeps the screen's aspect ratio. With 760 high on a 1080×1920 screen, the
        // width is 760 × 1080 / 1920 = 427.5.
        photo.GetComponent<RectTransform>().sizeDelta = new Vector2(px * Screen.width / Screen.height, px);
        // The parent frame is 16 units larger in each dimension, which leaves an 8-unit border on
        // every side of the photo.
        photo.transform.parent.GetComponent<RectTransform>().sizeDelta = photo.GetComponent<RectTransform>().sizeDelta + Vector2.one * 16;

        photoScreenshot.GetComponent<Canvas>().enabled = true;
        popupController.GetComponent<Animator>().SetTrigger(hashShowScreenshot);
    }

    IEnumerator Share()
    {
        // Sharing starts one second after the tap.
        yield return new WaitForSeconds(1f);

        string text = "#PARADE";
        string url = "app.example/download";
        string img = imagePath;

        SocialConnector.SocialConnector.Share(text, url, img);

        // The event is logged as an image share with no specific network, because the platform
        // share sheet picks the target.
        AnalyticsEvent.SocialShare(ShareType.Image, SocialNetwork.None, null, null);
    }
}
