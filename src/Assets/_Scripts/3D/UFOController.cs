/*
 * Places the UFO at an offset from the player, and that offset tweens between five fixed values.
 * Only UpdatePosition moves the object: it takes x and y from the offset and z from the player's z
 * plus the offset. Moves away from the player clear both flags at once. Moves toward the player
 * set IsReachPlayer, and for ComeOver also IsOverPlayer, only when the tween finishes.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

// プレイヤーを追う UFO。一度目の失敗でプレイヤーのところへ、二度目で頭の上へ来る
public class UFOController : MonoBehaviour
{
    public ReactiveProperty<bool> IsReachPlayer = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> IsOverPlayer = new ReactiveProperty<bool>(false);

    // プレイヤーからの位置
    static readonly Vector3 awayOffset = new Vector3(0, 40, -60);
    static readonly Vector3 idleOffset = new Vector3(0, 14, -24);
    static readonly Vector3 reachOffset = new Vector3(0, 6, -6);
    static readonly Vector3 behindOffset = new Vector3(0, 5, -3);
    static readonly Vector3 overOffset = new Vector3(0, 3, 0);
    const float MOVE_TIME = 0.5f;

    Vector3 offset = awayOffset;
    Tween moveTween;

    public void UpdatePosition(GameObject player)
    {
        // The player's x and y are ignored. For example, a player at z 100 with idleOffset puts
        // the UFO at (0, 14, 76).
        transform.position = new Vector3(offset.x, offset.y, player.transform.position.z + offset.z);
    }

    public void GoAway(GameObject player)
    {
        MoveTo(awayOffset, false, false);
    }

    public void Idle(GameObject player)
    {
        MoveTo(idleOffset, false, false);
    }

    public void Coming()
    {
        MoveTo(reachOffset, true, false);
    }

    public void ComingBehind(GameObject player)
    {
        MoveTo(behindOffset, true, false);
    }

    public void ComeOver(GameObject player)
    {
        MoveTo(overOffset, true, true);
    }

    // 着いたところで旗を立てる
    void MoveTo(Vector3 target, bool isReach, bool isOver)
    {
        // Killing the previous tween stops its OnComplete from later overwriting the flags set by
        // this move.
        moveTween.Kill();
        if (!isReach)
        {
            IsReachPlayer.Value = false;
            IsOverPlayer.Value = false;
        }
        moveTween = DOTween.To(() => offset, pos => offset = pos, target, MOVE_TIME)
            .SetEase(Ease.OutCubic)
            .OnComplete(() => {
                IsReachPlayer.Value = isReach;
                IsOverPlayer.Value = isOver;
            });
    }
}
