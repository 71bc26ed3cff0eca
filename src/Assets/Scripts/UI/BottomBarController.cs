/*
 * Turns back-button clicks into the tapBackButton stream, which other code subscribes to. Each tap
 * also gives light haptic feedback and plays the AudioManager's button-off sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using TapticPlugin;

// 設定、プロフィール、ステージ選択、メニューの下のバー
public class BottomBarController : MonoBehaviour
{
	public Button backButton;

	public Subject<Unit> tapBackButton = new Subject<Unit>();

	void Start()
	{
		backButton.onClick.AddListener(() => {
			tapBackButton.OnNext(Unit.Default);

			TapticManager.Impact(ImpactFeedback.Light);
			Camera.main.GetComponent<AudioManager>().PlayButtonOff();
		});
	}
}
