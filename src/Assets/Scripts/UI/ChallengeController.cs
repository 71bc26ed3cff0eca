/*
 * Shows three challenge texts with their cleared markers, hiding and showing them by enabling this
 * object's Canvas rather than its GameObject. ClearChallenge marks the matching text and, if the
 * panel was hidden, shows it for two seconds. ClearAll shows the current tasks as all cleared,
 * then 1.5 seconds later shows the next level's tasks and the next button. Tapping that button
 * hides the panel and emits tapNextButton. The panel can slide down by BOSS_HP_SPACE to make room
 * for a boss HP bar.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;

// チャレンジの表示（ScreenController の challengeController）
public class ChallengeController : MonoBehaviour
{
	public Text[] taskTexts = new Text[3];
	public GameObject[] clearedIcons = new GameObject[3];
	public Text levelText;
	public Button nextButton;

	public Subject<Unit> tapNextButton = new Subject<Unit>();

	const float BOSS_HP_SPACE = 40;
	IEnumerator delayHide;

	void Start()
	{
		nextButton.onClick.AddListener(() => {
			nextButton.gameObject.SetActive(false);
			HideChallenge();
			tapNextButton.OnNext(Unit.Default);
		});
		nextButton.gameObject.SetActive(false);
	}

	public void ShowChallenge(string[] text, bool[] isCleared)
	{
		// Both text and isCleared need at least as many entries as taskTexts, or indexing throws.
		for (int i = 0; i < taskTexts.Length; i++) {
			taskTexts[i].text = text[i];
			clearedIcons[i].GetComponent<Canvas>().enabled = isCleared[i];
		}
		GetComponent<Canvas>().enabled = true;
	}

	public void HideChallenge()
	{
		GetComponent<Canvas>().enabled = false;
	}

	// バトル中にクリアしたとき、そのチャレンジに印をつけて少し見せる
	public void ClearChallenge(string text)
	{
		for (int i = 0; i < taskTexts.Length; i++) {
			// Tasks are matched by their shown text, so every slot with an equal text gets marked.
			if (taskTexts[i].text == text) {
				clearedIcons[i].GetComponent<Canvas>().enabled = true;
			}
		}
		bool isShowing = GetComponent<Canvas>().enabled;
		GetComponent<Canvas>().enabled = true;
		// A panel that is already visible, for example during ShowNextLevel, stays up with no
		// timer. Otherwise the old timer is stopped so that only the newest one hides the panel.
		if (!isShowing) {
			if (delayHide != null) {
				StopCoroutine(delayHide);
			}
			delayHide = DelayHide();
			StartCoroutine(delayHide);
		}
	}

	IEnumerator DelayHide()
	{
		yield return new WaitForSeconds(2f);
		HideChallenge();
	}

	// 三つともクリア: 今のレベルを見せてから次のレベルのチャレンジへ
	public void ClearAll(string[] currentLabel, string[] nextLabel, int level)
	{
		ShowChallenge(currentLabel, new bool[] { true, true, true });
		StartCoroutine(ShowNextLevel(nextLabel, level));
	}

	IEnumerator ShowNextLevel(string[] nextLabel, int level)
	{
		yield return new WaitForSeconds(1.5f);
		// The label shows the next level: level 2 becomes "Lv.3".
		levelText.text = "Lv." + (level + 1);
		ShowChallenge(nextLabel, new bool[] { false, false, false });
		nextButton.gameObject.SetActive(true);
	}

	public void MoveDownForBossHP()
	{
		Move(-BOSS_HP_SPACE);
	}

	public void MoveUpForBossHP()
	{
		Move(0);
	}

	void Move(float y)
	{
		RectTransform rect = GetComponent<RectTransform>();
		// Tweens only the y of anchoredPosition to an absolute value: -40 for the boss HP bar and
		// 0 to return. x keeps its current value.
		DOTween.To(() => rect.anchoredPosition, (Vector2 pos) => rect.anchoredPosition = pos, new Vector2(rect.anchoredPosition.x, y), 0.3f).SetEase(Ease.OutCubic);
	}
}
