/*
 * Takes a square screenshot of the area above the finder mark's bottom edge and turns it into a
 * Sprite. A shot tap hides this canvas and sets enableCapture, and the next OnRenderObject reads
 * the screen into a texture. Two frames after the tap, LoadScreenshot shows the canvas again and
 * replaces photo with a Sprite over that texture. A frame later it emits tapShotButoton, and
 * GetSprite returns the new photo from then on. Start sizes the textures and rects for both
 * orientations, and the orientation at capture time picks which pair is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityEngine.Events;
using TapticPlugin;

public class TakePictureController : MonoBehaviour
{
	public Button shotButton;
	public GameObject finderMark;
	public Canvas rootCanvas;

	public Subject<Unit> tapShotButoton = new Subject<Unit>();

    private int screenBottomOffset;

    // 正方形回転用
	private Texture2D photoTextureVertical;
	private Texture2D photoTextureHorizontal;
	private Rect capturedRectVertical;
	private Rect capturedRectHorizontal;
	private Rect capturedRectForSpriteVertical;
	private Rect capturedRectForSpriteHorizontal;
    private Sprite photo;

	private bool enableCapture;
	private WaitForEndOfFrame waitForEndOfFrame;

	private void Start()
	{
		shotButton.onClick.AddListener(() => {
			TapShotButton();
			TapticManager.Impact(ImpactFeedback.Light);
		});
		
		RectTransform r = finderMark.GetComponent<RectTransform>();
		// The finder mark's bottom offset in canvas units, times the scale factor, gives pixels:
		// 100 units at scale 2 is 200 px.
		screenBottomOffset = Mathf.FloorToInt(r.offsetMin.y * rootCanvas.GetComponent<CanvasScaler>().scaleFactor);

		// Both layouts are computed from the screen size at Start. In portrait, the vertical
		// square spans the full width, centered in the area above the offset; the horizontal
		// square treats the height as the width after rotation. For example, at 1080x1920 with an
		// offset of 200, the vertical square starts at y = (1920 - 200 - 1080) / 2 + 200 = 520.
		// The horizontal square has side 880 and starts at x = 960 - 440 = 520, y = 200.
		if (Screen.width < Screen.height)
        {
            // 回転対応用
			photoTextureVertical = new Texture2D(Screen.width, Screen.width);
			photoTextureHorizontal = new Texture2D(Screen.width - screenBottomOffset, Screen.width - screenBottomOffset);
			capturedRectVertical = new Rect(0, (Screen.height - screenBottomOffset - Screen.width) / 2 + screenBottomOffset, Screen.width, Screen.width);
			capturedRectHorizontal = new Rect(Screen.height / 2 - (Screen.width - screenBottomOffset) / 2, screenBottomOffset, Screen.width - screenBottomOffset, Screen.width - screenBottomOffset);
			// Sprite rects start at the texture origin, because ReadPixels writes at 0, 0.
			capturedRectForSpriteVertical = new Rect(0, 0, capturedRectVertical.width, capturedRectVertical.height);
			capturedRectForSpriteHorizontal = new Rect(0, 0, capturedRectHorizontal.width, capturedRectHorizontal.height);
        }
        else
        {
            // 回転対応用
			photoTextureVertical = new Texture2D(Screen.height, Screen.height);
			photoTextureHorizontal = new Texture2D(Screen.height - screenBottomOffset, Screen.height - screenBottomOffset);
			capturedRectVertical = new Rect(0, (Screen.width - screenBottomOffset - Screen.height) / 2 + screenBottomOffset, Screen.height, Screen.height);
			capturedRectHorizontal = new Rect(Screen.width / 2 - (Screen.height - screenBottomOffset) / 2, screenBottomOffset, Screen.height - screenBottomOffset, Screen.height - screenBottomOffset);
			capturedRectForSpriteVertical = new Rect(0, 0, capturedRectVertical.width, capturedRectVertical.height);
			capturedRectForSpriteHorizontal = new Rect(0, 0, capturedRectHorizontal.width, capturedRectHorizontal.height);
        }

		waitForEndOfFrame = new WaitForEndOfFrame();
		enableCapture = false;
	}
	private void TapShotButton()
	{
		GetComponent<Canvas>().enabled = false;
		Camera.main.GetComponent<AudioManager>().PlayShutter();

		enableCapture = true;
		StartCoroutine(LoadScreenshot());
	}

	private IEnumerator LoadScreenshot()
	{
		yield return null;
		yield return null;

		GetComponent<Canvas>().enabled = true;
        // The previous sprite is destroyed; the same texture is reused for every shot.
        Destroy(photo);
        if (Screen.width < Screen.height)
        {
			photo = Sprite.Create(photoTextureVertical, capturedRectForSpriteVertical, Vector2.zero);
        }
        else
        {
			photo = Sprite.Create(photoTextureHorizontal, capturedRectForSpriteHorizontal, Vector2.zero);
        }


		yield return null;

		tapShotButoton.OnNext(Unit.Default);
	}

	public void OnRenderObject()
	{
		// The read happens only once per tap, because the flag is cleared after it. Apply uploads
		// the pixels that were read to the texture.
		if (enableCapture)
		{
            // 正方形回転用
            if (Screen.width < Screen.height)
            {
				photoTextureVertical.ReadPixels(capturedRectVertical, 0, 0);
				photoTextureVertical.Apply();
            }
            else
            {
				photoTextureHorizontal.ReadPixels(capturedRectHorizontal, 0, 0);
				photoTextureHorizontal.Apply();
            }

			enableCapture = false;
		}
	}

    public Sprite GetSprite(){
        return photo;
    }
}
