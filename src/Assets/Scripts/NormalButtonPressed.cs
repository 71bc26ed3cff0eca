/*
 * A Button that shifts every child rect one unit down on press and back up on release, only while
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class NormalButtonPressed : Button
{
	bool isPressed = false;
	bool isEnter = false;

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		if(interactable) {
			for(int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition += Vector2.down;
			}
			isEnter = true;
			isPressed = true;
		}
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		if(interactable) {
			// Children move back only when this button recorded the press.
			if(isPressed && isEnter) {
				for(int i = 0; i < transform.childCount; i++) {
					transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition += Vector2.up;
				}
			}
			isPressed = false;
			isEnter = false;
		}
	}
}
