/*
 * Marks this item as shown and passes its index to a parent LoopAnimationController the first time
 * a camera not named "SceneCamera" or "Preview Camera" is about to render it.
 */
using UnityEngine;

public class LoopAnimationItem : MonoBehaviour
{
    public int index;
    public bool isShowed;

    void OnWillRenderObject()
    {
        if (!isShowed && Camera.current.name != "SceneCamera" && Camera.current.name != "Preview Camera")
        {
            isShowed = true;
            if (GetComponentInParent<LoopAnimationController>() != null)
            {
                GetComponentInParent<LoopAnimationController>().ShowLoopItem(index);
            }
        }
    }
}
