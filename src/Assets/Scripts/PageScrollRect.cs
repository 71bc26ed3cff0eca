/*
 * Turns the scroll view into a three-page pager. When a drag ends it stops inertia and picks the
 * nearest page from the content offset, stepping one page in the flick direction if the drag
 * stayed on the same page. It then clamps the page, tweens the content there and passes the page
 * to the parent's StageSelectController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class PageScrollRect : ScrollRect
{
	float pageWidth;
	/// <summary>
	/// Last settled page, from 0 to -2.
	/// </summary>
	int prevPageIndex;

	protected override void Awake()
	{
		base.Awake();
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);

		StopMovement();

		pageWidth = content.sizeDelta.x / 3;
		// Example: content 3000 wide gives pageWidth 1000, so an offset of -1400 rounds to page
		// -1.
		int pageIndex = Mathf.RoundToInt(content.anchoredPosition.x / pageWidth);

		if(pageIndex == prevPageIndex) {
			if(Mathf.Abs(eventData.delta.x) >= 5) {
				pageIndex += (int)Mathf.Sign(eventData.delta.x);
			}
		}

		// Plays the haptic only when the clamped target differs from the previous page.
		if(Mathf.Clamp(pageIndex, -2, 0) != prevPageIndex) {
			TapticPlugin.TapticManager.Selection();
		}

		if(pageIndex > 0) {
			pageIndex = 0;
		}
		if(pageIndex < -2) {
			pageIndex = -2;
		}

		float distance = pageIndex * (content.transform.GetChild(0).gameObject.GetComponent<RectTransform>().sizeDelta.x + content.gameObject.GetComponent<HorizontalLayoutGroup>().spacing);

		DOTween.To(
			() => content.anchoredPosition,
			(Vector2 size) => content.anchoredPosition = size,
			new Vector2(distance, content.anchoredPosition.y), 0.5f)
			.SetEase(Ease.OutCubic);

		// Negated so the marker receives 0 to 2.
		transform.parent.gameObject.GetComponent<StageSelectController>().ChangeMarker(-pageIndex);

		prevPageIndex = pageIndex;
	}
}
