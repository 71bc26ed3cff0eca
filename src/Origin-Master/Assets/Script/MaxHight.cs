/*
 * Scales this object to fit the canvas, using 375 units as the reference size.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaxHight : MonoBehaviour
{
    public void SetHeight(RectTransform canvasRect){
        float min = 375f;
        // Portrait scales by width, e.g. 750 wide gives 2; landscape uses 0.75 of height, e.g. 500
        // high gives 1.
        if(canvasRect.sizeDelta.x < canvasRect.sizeDelta.y){
            transform.localScale = Vector3.one * canvasRect.sizeDelta.x / min;
        } else{
            transform.localScale = Vector3.one * 0.75f * canvasRect.sizeDelta.y / min;
        }
    }
}
