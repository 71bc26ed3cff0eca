using UnityEngine;
using UnityEngine.UI;
using UniRx;

// チュートリアルの画面: 文章、スキップボタン、動きを見せる指
public class TutorialController : MonoBehaviour
{
    public Text tutorialText;
    public GameObject textPanel;
    public Button skipButton;
    public GameObject finger;

    public Subject<Unit> tapScreen = new Subject<Unit>();
    public Subject<Unit> tapSkipButton = new Subject<Unit>();

    // 文章を見せている間 true（タップで次へ）
    public bool isTextState;

    int hashTap = Animator.StringToHash("Tap");
    int hashSlideDown = Animator.StringToHash("SlideDown");
    int hashSlideUp = Animator.StringToHash("SlideUp");
    int hashSlideSide = Animator.StringToHash("SlideSide");

    void Start()
    {
        skipButton.onClick.AddListener(() => {
            tapSkipButton.OnNext(Unit.Default);
        });
    }

    public void ShowSkipButton()
    {
        skipButton.GetComponent<Canvas>().enabled = true;
    }

    public void HideSkipButton()
    {
        skipButton.GetComponent<Canvas>().enabled = false;
    }

    public void SetActiveTutorialText(bool isActive)
    {
        isTextState = isActive;
        textPanel.GetComponent<Canvas>().enabled = isActive;
    }

    public void SetText(string text)
    {
        tutorialText.text = text;
    }

    public void ShowFinger()
    {
        finger.GetComponent<Canvas>().enabled = true;
    }

    public void HideFinger()
    {
        finger.GetComponent<Canvas>().enabled = false;
    }

    public void Tap()
    {
        finger.GetComponent<Animator>().SetTrigger(hashTap);
    }

    public void SlideDown()
    {
        finger.GetComponent<Animator>().SetTrigger(hashSlideDown);
    }

    public void SlideUp()
    {
        finger.GetComponent<Animator>().SetTrigger(hashSlideUp);
    }

    public void SlideSide()
    {
        finger.GetComponent<Animator>().SetTrigger(hashSlideSide);
    }
}
