/*
 * Drives one animal in a beat-synced walking scene. ManualStart must run before anything else: it
 * caches the audio player and animator, loads effect prefabs, and subscribes to swipe, beat and
 * walk-speed streams. An outside caller then runs UpdatePosition each frame to move the animal
 * forward and apply gravity. Action codes 2, 4/6 and 8 map to kick, hihat and snare; each plays a
 * sound (unless the animal is an enemy) and a DOTween squash, jump or spin. Animator speed follows
 * GameManager.BPM, at BPM/120 for normal walking and BPM/60 during fast moves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;
using UnityEngine.Advertisements;

public class AnimalController : MonoBehaviour
{
    /// <summary>
    /// Downward acceleration subtracted from moveDirection.y each frame; PlayFail sets it to 0 and
    /// PlayWalk restores 98.
    /// </summary>
    private float gravity = 98f;
    public Animator animator;
    public Vector3 moveDirection;
    /// <summary>
    /// Hashed once so Jump can fire the trigger without a string lookup each time.
    /// </summary>
    private int hashJump = Animator.StringToHash("Jump");
    public int posNum;
    private AudioPlayer audioPlayer;
    private GameObject circleEffect, halfTurnLineFX, stepEffect;
    public float bossHP = 3;
    public float baseSize = 1;
    public bool isEnemy;
    public bool isPlayer;
    public bool isBlinking;

    public string id;

    private TouchManager touchManager;
    private bool isGameOver;
    /// <summary>
    /// False freezes the animator (speed 0) and stops UpdatePosition from translating, though
    /// vertical velocity keeps integrating.
    /// </summary>
    public ReactiveProperty<bool> isActiveAnimation = new ReactiveProperty<bool>(true);
    /// <summary>
    /// Step in a four-step kick, hihat, snare, hihat pattern used by action code 0.
    /// </summary>
    private int actionCounter;
    public Subject<int> actionStream = new Subject<int>();

    /// <summary>
    /// Ground height: at or below it, vertical velocity becomes a spring back toward this value
    /// instead of gravity.
    /// </summary>
    private float landPosy = 0.01f;

    public void ManualStart()
    {
        audioPlayer = GetComponent<AudioPlayer>();

        circleEffect = Resources.Load("effects/CircleEffect") as GameObject;
        halfTurnLineFX = Resources.Load("effects/HalfTurnLineEffect") as GameObject;
        stepEffect = Resources.Load("effects/SideStepParticleEffect") as GameObject;

        animator = GetComponent<Animator>();
        animator.speed = 0;
        // A UniRx ReactiveProperty pushes its current value on subscribe, so the initial true at
        // once sets the speed to BPM/120, e.g. BPM 120 gives speed 1.
        isActiveAnimation.Subscribe((n) => {
            animator.speed = (n ? GameManager.BPM / 120f : 0);
        });

        GameManager gameManager = Camera.main.GetComponent<GameManager>();
        touchManager = Camera.main.GetComponent<TouchManager>();

        // Each swipe subscription needs a saved difficulty other than 0, a game state other than
        // Stop, and isPlayer; AddTo ends the subscription with this object.
        touchManager.swipeStream
        .Where(n => n == 2) //Kick
        .Where(_ => SaveData.GetInt("difficulty", 1) != 0 &&gameManager.gameState.Value!=GameState.Stop && isPlayer)
        .Subscribe(n =>
        {
            PlayKick();
        })
        .AddTo(this);
        touchManager.swipeStream
            .Where(n => (n == 4 || n == 6)) //Hihat
            .Where(_ => SaveData.GetInt("difficulty", 1) != 0 &&gameManager.gameState.Value!=GameState.Stop && isPlayer)
            .Subscribe(n =>
            {
                // Code 4 passes -1, so the animal spins -360; code 6 passes 1 and spins 360.
                PlayHihat(n == 4 ? -1 : 1);
                if (transform.parent.GetComponent<PlayersManager>() != null)
                {
                    transform.parent.GetComponent<PlayersManager>().PlayMemberAction(n);
                }
            })
            .AddTo(this);
        touchManager.swipeStream
            .Where(n => n == 8) //snare
            .Where(_ => SaveData.GetInt("difficulty", 1) != 0 &&gameManager.gameState.Value!=GameState.Stop && isPlayer)
            .Subscribe(n =>
            {
                PlaySnare();
                if (transform.parent.GetComponent<PlayersManager>() != null)
                {
                    transform.parent.GetComponent<PlayersManager>().PlayMemberAction(n);
                }
            })
            .AddTo(this);
        // Every eighth beat restarts the code-0 pattern at the kick.
        gameManager.BeatCounter.Where(n => n % 8 == 0 && isPlayer).Subscribe(_ =>
        {
            actionCounter = 0;
        }).AddTo(this);

        // Code 0 advances the four-step pattern; the other codes use the same mapping as the
        // swipes.
        actionStream.Where(n => isPlayer).Subscribe(n=> { 
            if (n == 0)
            {
                if (actionCounter == 0)
                {
                    PlayKick();
                }
                else if (actionCounter == 1)
                {
                    // 100 is above 99, so PlayHihat picks the spin direction from the x position.
                    PlayHihat(100f);
                }
                else if (actionCounter == 2)
                {
                    PlaySnare();
                }
                else if (actionCounter == 3)
                {
                    PlayHihat(100f);
                }
                actionCounter++;
                // Wraps the counter so it stays in 0..3.
                if (actionCounter == 4)
                {
                    actionCounter = 0;
                }
            }
            else if (n == 2)
            {
                PlayKick();
            }
            else if (n == 4)
            {
                PlayHihat(-1);
            }
            else if (n == 6)
            {
                PlayHihat(1);
            }
            else if (n == 8)
            {
                PlaySnare();
            }
        });

        // Walk speeds below 4 give BPM/120 and speeds above 4 give BPM/60; exactly 4, or a
        // magnitude of 0.01 or less, leaves the speed unchanged.
        GameManager.WalkSpeed.Where(n=>Mathf.Abs(n) > 0.01f).Subscribe(n =>
      {
          if (animator != null && n < 4f)
          {
              animator.speed = (GameManager.BPM / 120f);
          }
          else if (animator != null && n > 4f)
          {
              animator.speed = (GameManager.BPM / 60f);
          }
      }).AddTo(this);
      // Random.value is in 0..1, so each animal waits 0.1 to 1.1 seconds.
      StartCoroutine(StartDelay(0.1f + Random.value));
    }
    private IEnumerator StartDelay(float sec) {
      yield return new WaitForSeconds(sec);
        // Reapplies the tempo rule after the delay, e.g. BPM 120 with walk speed 6 gives speed 2.
        animator.speed = (GameManager.WalkSpeed.Value < 4f ? GameManager.BPM / 120f : GameManager.BPM / 60f);
        
    }

    /// <summary>
    /// The forward velocity is reread from the shared walk speed on every call.
    /// </summary>
    public void UpdatePosition()
    {
        moveDirection.z = GameManager.WalkSpeed.Value;
        if (isActiveAnimation.Value)
        {
            // Translate moves in local space by default, so the velocity follows the animal's own
            // facing.
            transform.Translate(moveDirection * Time.deltaTime);
        }

        // Airborne animals fall. After game over they keep falling even below ground. Otherwise
        // the height is pulled back to landPosy.
        if (transform.position.y > landPosy)
        {
            moveDirection.y -= gravity * Time.deltaTime;
        }
        else if(isGameOver)
        {
            moveDirection.y -= gravity * Time.deltaTime;
        }
        else
        {
            // Spring toward the ground, e.g. y = -0.09 gives an upward velocity of 1.
            moveDirection.y = (landPosy - transform.position.y) * 10;
        }
    }

    /// <summary>
    /// Same mapping as the swipe codes; any other index does nothing.
    /// </summary>
    public void PlayAction(int index)
    {
        if (index == 2)
        {
            PlayKick();
        }
        else if (index == 4 || index == 6)
        {
            PlayHihat(index == 4 ? -1 : 1);
        }
        else if (index == 8)
        {
            PlaySnare();
        }
    }

    public void PlayKick()
    {
        // Enemies stay silent but still animate.
        if (!isEnemy) {
            audioPlayer.PlayAudioKick();
        }
        Down();
        // Only the player forwards its action to the parent PlayersManager.
        if (transform.parent.GetComponent<PlayersManager>() != null && isPlayer)
        {
            transform.parent.GetComponent<PlayersManager>().PlayMemberAction(2);
        }
    }

    public void PlaySnare()
    {
        if (!isEnemy) {
            audioPlayer.PlayAudioSnare();
        }
        Jump();
        if (transform.parent.GetComponent<PlayersManager>() != null && isPlayer)
        {
            transform.parent.GetComponent<PlayersManager>().PlayMemberAction(8);
        }
    }

    public void PlayHihat(float _threshold = 100f)
    {
        if (!isEnemy) {
            audioPlayer.PlayAudioHihat();
        }
        // A value above 99 means automatic: the sign of x*0.1 chooses the turn, e.g. x = -3 gives
        // -0.3 and turns -360, while x = 0 turns 360.
        float threshold = (_threshold > 99 ? transform.position.x * 0.1f : _threshold);
        if (0 > threshold)
        {
            TurnTo(-360);
            if (transform.parent.GetComponent<PlayersManager>() != null && isPlayer)
            {
                transform.parent.GetComponent<PlayersManager>().PlayMemberAction(4);            }
        }
        else
        {
            TurnTo(360);
            if (transform.parent.GetComponent<PlayersManager>() != null && isPlayer)
            {
                transform.parent.GetComponent<PlayersManager>().PlayMemberAction(6);            }
        }
    }

    public void Jump()
    {
        // Launch speed drops by half the current height, e.g. y = 4 gives 23; UpdatePosition's
        // gravity brings it back down.
        moveDirection.y = 25 - transform.position.y / 2;
        animator.SetTrigger(hashJump);
        // Kills running tweens and resets scale and rotation so the new stretch starts from
        // neutral.
        transform.DOKill();
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;
        var seq = DOTween.Sequence();
        // Stretches tall for 0.3 s, then settles to baseSize for 0.3 s.
        seq.Append(transform.DOScale(new Vector3(0.6f, 1.6f, 0.6f)*baseSize, 0.3f).SetEase(Ease.OutCubic));
        seq.Append(transform.DOScale(Vector3.one * baseSize, 0.3f).SetEase(Ease.InOutCubic));
        if (isEnemy)
        {
            var fx = Instantiate(circleEffect, transform.position, Quaternion.identity);
            Destroy(fx, 1);
        }
    }

    public void Down()
    {
        transform.DOKill();
        transform.localScale = Vector3.one;
        transform.rotation = Quaternion.identity;
        var seq = DOTween.Sequence();
        // Squashes flat for 0.1 s, rebounds tall for 0.2 s, then settles for 0.2 s, all times
        // baseSize.
        seq.Append(transform.DOScale(new Vector3(1.5f, 0.3f, 1.5f)*baseSize, 0.1f).SetEase(Ease.OutCubic));
        seq.Append(transform.DOScale(new Vector3(0.8f, 1.2f, 0.8f)*baseSize, 0.2f).SetEase(Ease.InOutCubic));
        seq.Append(transform.DOScale(Vector3.one*baseSize, 0.2f).SetEase(Ease.InOutCubic));
        if (isEnemy)
        {
            var fx = Instantiate(stepEffect, transform.position, Quaternion.Euler(0, 180, 0));
            Destroy(fx, 1);
        }
    }

    void TurnTo(float n)
    {
        transform.DOKill();
        transform.rotation = Quaternion.identity;
        // FastBeyond360 makes a ±360 target spin a full turn instead of staying still.
        transform.DORotate(Vector3.up * n, 0.3f, RotateMode.FastBeyond360).SetEase(Ease.OutCubic);
        if (isEnemy)
        {
            // Parented to the animal so the line effect follows the spin; it is removed after 0.2
            // s.
            var fx = Instantiate(halfTurnLineFX, transform.position, Quaternion.identity, transform);
            Destroy(fx, 0.2f);
        }
    }

    public void PlayBark()
    {
        audioPlayer.PlayAppear();
    }

    public void Coin()
    {
        audioPlayer.PlayAudioCoin();
    }
    public void PlayBad()
    {
        audioPlayer.PlayAudioWo();
        Blink(2f);
    }

    public void PlayFail()
    {
        isGameOver=true;
        // Puts the animal at x = 0, y = 0, stops the shared walk speed and disables touch input;
        // PlayWalk undoes these.
        transform.position = new Vector3(0, 0, transform.position.z);
        GameManager.WalkSpeed.Value = 0f;
        // With gravity at 0 and isGameOver set, UpdatePosition keeps this 0.5 upward velocity, so
        // the animal drifts up.
        moveDirection.y = 0.5f;
        gravity = 0;
        touchManager.enableInteraction = false;
    }

    public void PlayWalk()
    {
        isGameOver = false;
        touchManager.enableInteraction = true;
        gravity = 98;
        GameManager.WalkSpeed.Value = GameManager.NormalSpeed;
    }

    public void Appear()
    {
        StartCoroutine(DelayAppear());
    }

    IEnumerator DelayAppear()
    {
        // Starts at zero scale, waits one frame, then grows over 1 s while spinning 1800 degrees,
        // which is five turns.
        transform.localScale = Vector3.zero;
        yield return null;
        var seq = DOTween.Sequence();
        seq.Append(transform.DOScale(new Vector3(1, 1, 1), 1).SetEase(Ease.InOutCubic));
        seq.Join(transform.DORotate(new Vector3(0f, 1800, 0.0f), 1, RotateMode.FastBeyond360).SetEase(Ease.InOutCubic));
    }

    public void Encounter(Vector3 pos, bool isBoss = false)
    {
        // A boss move lasts eight sixteenth-beats; other moves last two.
        float time = isBoss ? GameManager.TimePer16Beat * 8f : GameManager.TimePer16Beat * 2f;

        var sequence = DOTween.Sequence();
        // A zero-length tween turns the animal to face along -pos and switches to the fast tempo.
        sequence.Append(transform.DOLocalRotateQuaternion(Quaternion.LookRotation(-pos), 0)
            .OnComplete(() =>
            {
                GetComponent<Animator>().speed = GameManager.BPM / 60f;
            }));
        // The target is pushed forward by the distance walked during the move, e.g. speed 5 and
        // time 0.5 add 2.5 units.
        sequence.Append(transform.DOMove(pos + Vector3.forward * GameManager.WalkSpeed.Value * time, time).SetEase(Ease.OutCubic));


        sequence.Append(transform.DOLocalRotateQuaternion(Quaternion.identity, 0).SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                GetComponent<Animator>().speed = GameManager.BPM / 120f;
            }));
    }

    public void Disappear(float time)
    {
        var sequence = DOTween.Sequence();
        // Spins three turns while shrinking; the object is destroyed when the scale tween
        // completes.
        sequence.Append(transform.DOLocalRotate(new Vector3(0, 1080, 0), time, RotateMode.FastBeyond360).SetEase(Ease.OutCubic));
        sequence.Join(transform.DOScale(Vector3.zero,time).SetEase(Ease.OutCubic).OnComplete(()=> {
            Destroy(this.gameObject);
        }));
    }
    public void ClearAction(Vector3 pos,bool isFull)
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOLocalRotateQuaternion(Quaternion.LookRotation(-pos), 0.1f).SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                animator.speed = GameManager.BPM / 60f;
            }));
        // Eight hops of height 1.5 over 2 s at constant pace.
        sequence.Append(transform.DOJump(pos,1.5f,8,2).SetEase(Ease.Linear));

        sequence.Append(transform.DOLocalRotateQuaternion(Quaternion.identity, 0.1f).SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                animator.speed = GameManager.BPM / 120f;
                if (isFull)
                {
                    // When isFull is true, the animal is removed after it lands and turns back.
                    Disappear(0.1f);
                }
            }));
    }
    public void FailAction()
    {
        var sequence = DOTween.Sequence();
        // The target is 40 units ahead in world z; the animal makes 16 hops of height 2 over 4 s,
        // then disappears.
        Vector3 eye = transform.position+ Vector3.forward*40;
        sequence.Append(transform.DOLocalRotateQuaternion(Quaternion.LookRotation(eye - transform.position), 0.1f).SetEase(Ease.InOutCubic)
            .OnComplete(() =>
            {
                animator.speed = GameManager.BPM / 60f;
            }));
        sequence.Append(transform.DOJump(eye, 2f, 16, 4).SetEase(Ease.Linear).OnComplete(() => {
            animator.speed = GameManager.BPM / 120f;
            Disappear(0.1f);
        }));
    }

    public void BecomeSmall()
    {
        // Damped bounce in eight steps of two sixteenth-beats each, from 1.5 down to 1; baseSize
        // is set to 1 only at the end.
        float time = GameManager.TimePer16Beat*2;
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DOScale(1.5f, time));

        sequence.Append(transform.DOScale(1.1f, time));

        sequence.Append(transform.DOScale(1.4f, time));

        sequence.Append(transform.DOScale(1.05f, time));

        sequence.Append(transform.DOScale(1.3f, time));

        sequence.Append(transform.DOScale(1.02f, time));

        sequence.Append(transform.DOScale(1.2f, time));

        sequence.Append(transform.DOScale(1f, time).OnComplete(()=> {
            baseSize = 1f;
        }));
    }

    public void ChangePosition(Vector3 pos)
    {
        var sequence = DOTween.Sequence();
        sequence.Append(transform.DORotateQuaternion(Quaternion.LookRotation(pos - transform.position), 0));
        sequence.AppendCallback(() =>
        {
            // GetComponent<AnimalController>() finds this same component.
            GetComponent<AnimalController>().animator.speed = GameManager.BPM / 60f;
        });
        // The move always takes 2 s at a linear pace, whatever the distance.
        sequence.Append(transform.DOMove(pos, 2).SetEase(Ease.Linear));
        sequence.Append(transform.DORotateQuaternion(Quaternion.identity, 0));
        sequence.AppendCallback(() =>
        {
            GetComponent<AnimalController>().animator.speed = GameManager.BPM / 120f;
        });
    }

    public void BreakupAction(float time)
    {
        // Slides 100 units along z over the given time at constant speed.
        transform.DOLocalMoveZ(transform.position.z + 100, time).SetEase(Ease.Linear);
    }

    public void SetVolumeTime(float time)
    {
        // The mute flag and show count come from the saved entry keyed by id, or a new
        // ListItemData if there is none.
        var savedData = SaveData.GetClass<ListItemData>(id, new ListItemData());
        if (audioPlayer == null) {
            return;
        }
        if (!savedData.isMuted)
        {
            // Volume is time divided by showedNum, e.g. 1 / 4 gives 0.25.
            audioPlayer.SetVolume(time / savedData.showedNum);
        }
        else
        {
            audioPlayer.SetVolume(0.0f);
        }
    }

    public void ReserveAudio(int[] score)
    {
        // Fetches the player again so this works even before ManualStart.
        audioPlayer = GetComponent<AudioPlayer>();
        if (audioPlayer != null)
        {
            audioPlayer.SetScheduledAudio(score);
        }
       
    }

    public void DestroyAudioReserved()
    {
        audioPlayer.DestroyAudioReserved();
    }

    public void SetVolume(float vol)
    {
        if (audioPlayer != null)
        {
            audioPlayer.SetVolume(vol);
        }
      
    }

    public void Blink(float sec)
    {
        StartCoroutine(OnOff(sec));
    }
    /// <summary>
    /// Toggles the child mesh every 0.1 s until sec has passed, e.g. about 20 toggles for 2 s.
    /// </summary>
    IEnumerator OnOff(float sec) {
        float counter = 0;
        isBlinking = true;
        while (counter < sec)
        {
            yield return new WaitForSeconds(0.1f);
            GetComponentInChildren<MeshRenderer>().enabled =!GetComponentInChildren<MeshRenderer>().enabled;
            counter += 0.1f;
        }
        isBlinking = false;
    }

    public void ResetRotation() {
        transform.rotation = Quaternion.identity;
    }

    public void Touched() {
        // Pushes this object into the camera's touch-up stream for its subscribers.
        Camera.main.GetComponent<CameraModeController>().touchUpStream.OnNext(gameObject);
    }
}
