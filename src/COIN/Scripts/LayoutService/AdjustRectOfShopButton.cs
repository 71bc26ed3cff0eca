/*
 * Fits the text's width, then sets this button's width to it plus the inspector offset; runs only
 * when called.
 */
using UnityEngine;

public class AdjustRectOfShopButton : MonoBehaviour {

    public GameObject textObject;
    public float offset;
	public void AdjustCoinButtonRect()
    {
        textObject.GetComponent<AdjustRectWithText>().CheckBound(false);
        GetComponent<RectTransform>().sizeDelta = new Vector2(textObject.GetComponent<RectTransform>().sizeDelta.x + offset, GetComponent<RectTransform>().sizeDelta.y);
    }
}
