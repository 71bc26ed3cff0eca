using System.Collections;
using UnityEngine;
using UniRx;

// 人のキャラクター（PlayersManager.characters）。動物のプレイヤーと同じく、スワイプを動きにして鳴らし、
// PlayersManager.PlayMemberAction へ渡す
public class PlayerController : MonoBehaviour
{
    public string id;
    public bool isBlinking;
    public Subject<int> actionStream = new Subject<int>();

    Animator animator;
    AudioPlayer audioPlayer;
    TouchManager touchManager;
    int actionCounter;
    static readonly int[] autoActions = { 2, 6, 8, 6 }; // Easy のタップ: キック、ハイハット、スネア、ハイハット

    void Start()
    {
        animator = GetComponent<Animator>();
        audioPlayer = GetComponent<AudioPlayer>();
        touchManager = Camera.main.GetComponent<TouchManager>();
        GameManager gameManager = Camera.main.GetComponent<GameManager>();

        touchManager.swipeStream
            .Where(_ => SaveData.GetInt("difficulty", 1) != 0 && gameManager.gameState.Value != GameState.Stop)
            .Subscribe(n => PlayAction(n))
            .AddTo(this);
        gameManager.BeatCounter
            .Where(n => n % 8 == 0)
            .Subscribe(_ => actionCounter = 0)
            .AddTo(this);
        actionStream
            .Subscribe(n => PlayAction(n == 0 ? autoActions[actionCounter++ % autoActions.Length] : n))
            .AddTo(this);
    }

    void Update()
    {
        transform.Translate(Vector3.forward * GameManager.WalkSpeed.Value * Time.deltaTime);
    }

    void PlayAction(int n)
    {
        if (n == 2)
        {
            audioPlayer.PlayAudioKick();
            animator.SetTrigger("Kick");
        }
        else if (n == 8)
        {
            audioPlayer.PlayAudioSnare();
            animator.SetTrigger("Snare");
        }
        else
        {
            audioPlayer.PlayAudioHihat();
            animator.SetTrigger("Hihat");
        }
        transform.parent.GetComponent<PlayersManager>().PlayMemberAction(n);
    }

    public void PlayBad()
    {
        audioPlayer.PlayAudioWo();
        StartCoroutine(Blink(2f));
    }

    IEnumerator Blink(float sec)
    {
        isBlinking = true;
        Renderer body = GetComponentInChildren<Renderer>();
        for (float time = 0; time < sec; time += 0.1f)
        {
            yield return new WaitForSeconds(0.1f);
            body.enabled = !body.enabled;
        }
        body.enabled = true;
        isBlinking = false;
    }

    public void Coin()
    {
        audioPlayer.PlayAudioCoin();
    }

    public void PlayFail()
    {
        GameManager.WalkSpeed.Value = 0f;
        touchManager.enableInteraction = false;
    }

    public void PlayWalk()
    {
        touchManager.enableInteraction = true;
        GameManager.WalkSpeed.Value = GameManager.NormalSpeed;
    }
}
