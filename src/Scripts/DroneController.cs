/*
 * Flies a drone object down from behind and above to where it was placed, holds it there, then
 * flies it off ahead and above, with all timings counted in GameManager.TimePer16Beat units. Start
 * records the placed spot, hides the drone at zero scale and parks it at the start point.
 * UpdatePosition keeps this object level with the player's z position.
 */
using UnityEngine;
using DG.Tweening;

public class DroneController : MonoBehaviour
{
    public GameObject droneBlinde;

    private Sequence seq;
    private Vector3 targetPos;
    private Vector3 firstPos;
    private Vector3 lastPos;

    // Start is called before the first frame update
    void Start()
    {
        seq = DOTween.Sequence();

        droneBlinde.transform.localScale = Vector3.zero;

        targetPos = droneBlinde.transform.position;
        // The entry point is 5 units back and 20 up from the placed spot; the exit point is 5
        // forward and 20 up.
        firstPos = targetPos + Vector3.back * 5 + Vector3.up * 20;
        lastPos = targetPos + Vector3.forward * 5 + Vector3.up * 20;

        droneBlinde.transform.position = firstPos;
    }

    public void UpdatePosition(GameObject player)
    {
        transform.position = new Vector3(0, 0, player.transform.position.z);
    }

    public void ShowDrone(float length)
    {
        // A scale above 0.1 means an earlier flight is still running. Killing it stops two
        // sequences from driving the same transform.
        if (droneBlinde.transform.localScale.x > 0.1f)
        {
            seq.Kill();
        }
        seq = DOTween.Sequence();

        droneBlinde.transform.localScale = Vector3.one;
        droneBlinde.transform.position = firstPos;

        // The arrival takes 16 − 1 = 15 units.
        seq.Append(
            droneBlinde.transform
                .DOLocalMove(targetPos, GameManager.TimePer16Beat * 16 - GameManager.TimePer16Beat)
                .SetEase(Ease.OutCubic)
        );

        // The drone holds for 16 × length units, then leaves over 16 units. For example, length 2
        // holds it for 32 units. On completion it is hidden and reset, ready for the next
        // ShowDrone.
        seq.Append(
            droneBlinde.transform
                .DOLocalMove(lastPos, GameManager.TimePer16Beat * 16)
                .SetEase(Ease.InCubic)
                .SetDelay(GameManager.TimePer16Beat * 16 * length)
                .OnComplete(() =>
                    {
                        droneBlinde.transform.localScale = Vector3.zero;
                        droneBlinde.transform.position = firstPos;
                    }
                )
        );
    }
}
