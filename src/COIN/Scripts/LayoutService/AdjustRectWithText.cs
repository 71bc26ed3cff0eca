/*
 * Sizes a Text's rect to its preferred size, capped at the screen width in canvas units minus 8;
 * runs one frame after start and is also called by the button and balloon adjusters.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AdjustRectWithText : MonoBehaviour {
	// Use this for initialization


	void Start () {
        StartCoroutine(LateCheck());
    }

    IEnumerator LateCheck()
    {
        yield return null;
        CheckBound();
    }

	public void CheckBound (bool withHight = false) {
        Text text = GetComponent<Text>();

        // For example, a 1080 px screen at scale factor 2 is 540 units wide, so the width is
        // capped at 532.
        float width = (text.preferredWidth + 2) < ((Screen.width / GetComponentInParent<CanvasScaler>().scaleFactor)) - 8 ? (text.preferredWidth + 2) : ((Screen.width / GetComponentInParent<CanvasScaler>().scaleFactor)) - 8;
        float height = text.preferredHeight + 2;
        if (withHight)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        }
        else
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(width, GetComponent<RectTransform>().sizeDelta.y);
        }
	}
}
