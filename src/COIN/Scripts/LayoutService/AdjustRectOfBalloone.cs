/*
 * Two frames after start, fits the text child to its content in both axes, then sizes this balloon
 * around it with padding.
 */
using UnityEngine;
using System.Collections;

public class AdjustRectOfBalloone : MonoBehaviour {

    public GameObject text;

	// Use this for initialization
	void Start () {
        StartCoroutine(LateAdjust());

    }

    IEnumerator LateAdjust()
    {
        yield return null;
        yield return null;
        text.GetComponent<AdjustRectWithText>().CheckBound(true);


        float offset = 32; // padding(16) * 2
        // Adds 32 to the width but only 25.6 to the height.
        GetComponent<RectTransform>().sizeDelta = new Vector2(text.GetComponent<RectTransform>().sizeDelta.x + offset, text.GetComponent<RectTransform>().sizeDelta.y + offset * 0.8f);
    }
    
}
