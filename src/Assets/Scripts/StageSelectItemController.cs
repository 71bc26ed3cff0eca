/*
 * Holds the UI references for one stage entry and the stage index it stands for, and stretches the
 * entry's width to fit the canvas.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TapticPlugin;

public class StageSelectItemController : MonoBehaviour
{
	public Image image;
	public Text title;
	public Text description;
	public Button payCoinButton;
	public Text cost;
	public Image coinIcon;
	public Button watchAdButton;
	public GameObject currentStage;

	private int stageIndex;

	public void SetStageIndex(int index)
	{
		stageIndex = index;
	}
	public int GetStageIndex()
	{
		return stageIndex;	
	}

	public void Resize(RectTransform canvasRect)
	{
		float screenMarginLeft = GetComponentInParent<ScreenController>().gameObject.GetComponent<RectTransform>().offsetMin.x;

		RectTransform r = GetComponent<RectTransform>();
		// Width is the canvas width minus 32 and minus the parent ScreenController's left offset
		// on both sides, with the height unchanged; for example, 1080 - 32 - 2*20 = 1008.
		Vector2 newSize = new Vector2(canvasRect.sizeDelta.x - 32.0f - screenMarginLeft * 2, r.sizeDelta.y);
		r.sizeDelta = newSize;
	}
}
