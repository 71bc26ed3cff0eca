/*
 * Shows the first N animationItems and hides the rest; newly activated items get a Show trigger, a
 * BPM-based speed and their LoopAnimationItem's isShowed cleared so it can report again. The other
 * methods pause, resume or hide all items.
 */
using UnityEngine;

public class LoopItemController : MonoBehaviour
{
    public GameObject[] animationItems;

    private int hashShow = Animator.StringToHash("Show");

    public void SetupShowingItem(int length)
    {
        // A length above the item count is clamped, so all items are shown.
        if (length > animationItems.Length)
        {
            length = animationItems.Length;
        }

        for (int i = 0; i < length; i++)
        {
            // Only inactive items are restarted, so items already showing keep playing and their
            // Show trigger and isShowed flag are left alone.
            if (!animationItems[i].activeSelf)
            {
                animationItems[i].SetActive(true);
                // Speed scales with BPM relative to 120, so 120 BPM plays at normal speed and 240
                // BPM at double speed.
                animationItems[i].GetComponent<Animator>().speed = GameManager.BPM / 120;
                animationItems[i].GetComponent<Animator>().SetTrigger(hashShow);
                animationItems[i].GetComponentInChildren<LoopAnimationItem>().isShowed = false;
            }
        }

        for (int i = length; i < animationItems.Length; i++)
        {
            animationItems[i].SetActive(false);
        }
    }

    public void StartAnimation()
    {
        for (int i = 0; i < animationItems.Length; i++)
        {
            animationItems[i].GetComponent<Animator>().speed = GameManager.BPM / 120;
        }
    }

    public void StopAnimation()
    {
        for (int i = 0; i < animationItems.Length; i++)
        {
            animationItems[i].GetComponent<Animator>().speed = 0;
        }
    }

    public void HideAllAnimation()
    {
        for (int i = 0; i < animationItems.Length; i++)
        {
            animationItems[i].SetActive(false);
        }
    }
}
