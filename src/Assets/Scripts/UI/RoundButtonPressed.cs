/*
 * Makes a UI button shrink to 90% scale on press and, on release, overshoot to 105% before
 * settling at 100%, tweening its own transform when it has an Image, else its parent's; isPressed
 * links each release bounce to an earlier press.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class RoundButtonPressed : Button {

    bool isPressed = false;

    public override void OnPointerDown(PointerEventData eventData) {
        base.OnPointerDown(eventData);

        if (!interactable) return;

        //画像の場合は、画像だけスケールを小さくする
        //そうでなければ、一つ下の親が持っている画像をスケールを小さくする
        if (GetComponent<Image>() != null) {
            transform.DOScale(0.9f, 0.1f).SetEase(Ease.OutCubic);
        } else {
            transform.parent.DOScale(0.9f, 0.1f).SetEase(Ease.OutCubic);
        }
        isPressed = true;
    }

    public override void OnPointerUp(PointerEventData eventData) {
        base.OnPointerUp(eventData);

        if (!interactable) return;

        //押下中の場合にのみ、一度拡大させた後、徐々に小さくさせる
        if (isPressed) {
            if (GetComponent<Image>() != null) {
                transform.DOScale(1.05f, 0.1f).SetEase(Ease.InOutCubic);
                // The 0.1 s delay starts the settle once the overshoot ends, so the two tweens run
                // back to back.
                transform.DOScale(1.0f, 0.1f).SetEase(Ease.InOutCubic).SetDelay(0.1f);
            } else {
                transform.parent.DOScale(1.05f, 0.1f).SetEase(Ease.InOutCubic);
                transform.parent.DOScale(1.0f, 0.1f).SetEase(Ease.InOutCubic).SetDelay(0.1f);
            }
        }
        isPressed = false;
    }
}
