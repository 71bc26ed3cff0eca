/*
 * Slides a menu canvas in and out with DOTween, switches the camera mode, and switches between
 * tabbed scroll views. Start wires each tab button to TapTab and creates closeMenuSteram.
 * LateStart then subscribes to the bottom bar's back button, which emits on closeMenuSteram before
 * closing the menu. ShowMenu enables the canvas, slides it up, redraws whichever list controllers
 * exist among its children and selects tab 0. CloseMenu slides it back and disables the canvas
 * once the tween finishes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class MenuViewController : MonoBehaviour
{
	public Button[] buttons;
	public GameObject[] scrollViews;
	public PointManager pointManager;
	private bool isShowingMenu = false;

	public BottomBarController bottomBarController;

	/// <summary>
	/// Assigned in Start, so other components can subscribe only after this Start has run.
	/// </summary>
	public Subject<Unit> closeMenuSteram;
	
	public enum MenuName {
		MemberMenu,
		LandMenu,
	}

    void Start ()
    {
		closeMenuSteram = new Subject<Unit>();
		
		for(int i = 0; i < buttons.Length; i++) {
			// Copies i so each delegate captures its own tab index, not the final loop value.
			int n = i;
			buttons[n].onClick.AddListener(
				delegate {
					TapTab(n);
				});
		}

		StartCoroutine(LateStart());
	}

	IEnumerator LateStart()
	{
		// Subscribes one frame after Start.
		yield return null;
		bottomBarController.tapBackButton
			.Subscribe(_ => {
				closeMenuSteram.OnNext(Unit.Default);
				CloseMenu();
			});
	}

	public void ShowMenu(MenuName menuName)
	{
		GetComponent<Canvas>().enabled = true;
		isShowingMenu = true;
		if(menuName == MenuName.LandMenu) {
			Camera.main.GetComponent<CameraController>().LandMenu();
		} else if(menuName == MenuName.MemberMenu) {
			Camera.main.GetComponent<CameraController>().MemberMenu();
		}

		RectTransform menuRect = GetComponent<RectTransform>();
		// Slides anchoredPosition y to the menu's own height over 0.5 s, e.g. height 800 ends at y
		// 800.
		DOTween.To(
			() => menuRect.anchoredPosition,
			(Vector2 pos) => menuRect.anchoredPosition = pos,
			new Vector2(0, menuRect.sizeDelta.y), 0.5f)
			.SetEase(Ease.OutCubic);

		MemberBoxController memberBoxController = GetComponentInChildren<MemberBoxController>();
		if(memberBoxController != null) {
			memberBoxController.DrawList();
		}
		MemberLevelController memberLevelController = GetComponentInChildren<MemberLevelController>();
		if(memberLevelController != null) {
			memberLevelController.DrawList();
		}
		MemberRhythmController memberRhythmController = GetComponentInChildren<MemberRhythmController>();
		if(memberRhythmController != null) {
			memberRhythmController.DrawList();
		}
		LandscapeBoxController landscapeBoxController = GetComponentInChildren<LandscapeBoxController>();
		if(landscapeBoxController != null) {
			StartCoroutine(landscapeBoxController.DrawList());
		}
		TapTab(0);
	}

	public void CloseMenu()
	{
		isShowingMenu = false;
		Camera.main.GetComponent<CameraController>().IdleMode();
		
		if(GetComponentInChildren<MemberBoxController>() != null) {
			GetComponentInChildren<MemberBoxController>().ResetTimer();
		}
		if(GetComponentInChildren<LandscapeBoxController>() != null) {
			GetComponentInChildren<LandscapeBoxController>().ResetTimer();
		}

		RectTransform menuRect = GetComponent<RectTransform>();
		// The canvas is disabled only on completion, so the menu stays visible while sliding out.
		DOTween.To(
			() => menuRect.anchoredPosition,
			(Vector2 pos) => menuRect.anchoredPosition = pos,
			new Vector2(0, 0), 0.5f)
			.OnComplete(() => GetComponent<Canvas>().enabled = false);
	}

	/// <summary>
	/// Only the selected tab's canvas is enabled; its label gets full alpha and scale 1, the others
	/// alpha 0.4 and scale 0.9. buttons needs at least as many entries as scrollViews.
	/// </summary>
	void TapTab(int index)
	{
		for(int i = 0; i < scrollViews.Length; i++) {
			if(index == i) {
				scrollViews[i].GetComponent<Canvas>().enabled = true;
				buttons[i].transform.GetChild(0).gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 1);
				buttons[i].transform.GetChild(0).gameObject.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutCubic);
			} else {
				scrollViews[i].GetComponent<Canvas>().enabled = false;
				buttons[i].transform.GetChild(0).gameObject.GetComponent<Text>().color = new Color(1, 1, 1, 0.4f);
				buttons[i].transform.GetChild(0).gameObject.transform.DOScale(Vector3.one * 0.9f, 0.2f).SetEase(Ease.OutCubic);
			}
		}
	}

	public bool IsShowingMenu()
	{
		return isShowingMenu;
	}
}
