/*
 * Fits the coin count text's width, then widens this button to that width plus a fixed margin,
 * keeping its height; runs two frames after start and can be called again.
 */
using UnityEngine;
using System.Collections;

public class AdjustRectOfCoinButton : MonoBehaviour {

    public GameObject coinNum;
    public bool isFloatUI;

	// Use this for initialization
	void Start () {
        StartCoroutine(LateAdjust());

    }

    IEnumerator LateAdjust()
    {
        yield return null;
        yield return null;
        AdjustCoinButtonRect();
    }

    public void AdjustCoinButtonRect()
    {
        coinNum.GetComponent<AdjustRectWithText>().CheckBound();
        // Float UI adds 94, otherwise 50.
        float offset = isFloatUI ? 48 * 2 - 2 : 26 * 2 - 2;
        GetComponent<RectTransform>().sizeDelta = new Vector2(coinNum.GetComponent<RectTransform>().sizeDelta.x + offset, GetComponent<RectTransform>().sizeDelta.y);
    }
}
