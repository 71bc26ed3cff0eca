/*
 * Opens this app's store page through a market scheme URL built from Application.identifier.
 */
using UnityEngine;

// ストアのレビューをお願いする（設定画面）
public class ReviewManager : MonoBehaviour
{
    public void RequestReview()
    {
        Application.OpenURL("market://details?id=" + Application.identifier);
    }
}
