/*
 * Keeps one selectable character as child 0 of this object and swaps it when the profile reports a
 * new id, on start from the saved id, or on left/right swipes while idle before the tutorial is
 * done. SetPlayer waits 0.1 s, destroys the current child, instantiates the prefab whose
 * controller id matches at the same position, publishes it on playerChanged and saves the id. The
 * player field is shared by the other methods, which pass actions, effects and queries to
 * whichever of PlayerController or AnimalController the current instance carries. While an animal
 * is active, its UpdatePosition runs every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using DG.Tweening;
using UnityEngine.Analytics;
using UniRx;
using System;

public class PlayersManager : MonoBehaviour
{
    public ProfileController profileController;
    /// <summary>
    /// Candidate prefabs, matched by the id of their AnimalController or PlayerController; element
    /// 0 is the fallback when no id matches.
    /// </summary>
    public GameObject[] characters;
    public GameObject successFX;
    public MemberController memberController;

    /// <summary>
    /// Stays null until the first SetPlayer finishes, which is at least one frame plus 0.1 s after
    /// Start.
    /// </summary>
    private GameObject player = null;

    /// <summary>
    /// Emits each newly instantiated character so listeners can rebind to it.
    /// </summary>
    public Subject<GameObject> playerChanged = new Subject<GameObject> ();
    public Subject<int> playerActionStream = new Subject<int> ();

    void Start ()
    {
       profileController.playerChanged.Subscribe (id => {
            StartCoroutine (SetPlayer (id));
        });

        // The null guard covers the time before the first character exists. The component check
        // skips characters that have only a PlayerController.
        Observable.EveryUpdate ().Where (_ => player != null && player.GetComponent<AnimalController> () != null).Subscribe (_ => {            
            player.GetComponent<AnimalController> ().UpdatePosition ();
        }).AddTo(this);

        TouchManager touchManager = Camera.main.GetComponent<TouchManager> ();
        GameManager gameManager = Camera.main.GetComponent<GameManager> ();
        ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager> ();

        // counter indexes the free player ids. Both counters are captured by the swipe lambda, so
        // they persist across swipes.
        int counter = 0;
        int chooseTimeCounter = 0;

        bool isFirstTouch = true;

        // Only swipe codes 4 and 6 count, and only in the Idle state while the saved
        // isTutorialDone flag is still 0.
        touchManager.swipeHorizontalStream.Where (n => n == 4 || n == 6).Where(_ => gameManager.gameState.Value == GameState.Idle && SaveData.GetInt ("isTutorialDone", 0) == 0).Subscribe (n => {
            if (isFirstTouch)
            {
                AnalyticsEvent.FirstInteraction (null);
                isFirstTouch = false;
            }

            if (n == 4)
            {
                counter--;
            }
            if (n == 6)
            {
                counter++;
            }

            // Wraps the index both ways. With 3 free ids, a swipe of 6 at 2 gives 3, which becomes
            // 0; a swipe of 4 at 0 gives -1, which becomes 2.
            if (counter >= resourceManager.GetIdPlayersFree ().Length)
            {
                counter = 0;
            }
            if (counter < 0)
            {
                counter = resourceManager.GetIdPlayersFree ().Length - 1;
            }

            // Resetting the rotation makes the quick 0.1 s spin start from zero. The swap
            // coroutine also waits 0.1 s, so the old character finishes spinning just as it is
            // replaced.
            player.transform.rotation = Quaternion.identity;
            float angle = n == 4 ? 360 : -360;
            player.transform.DORotate (Vector3.up * angle, 0.1f, RotateMode.FastBeyond360).SetEase(Ease.InCubic);
            // The same angle is passed on, so the new character spins the same way over 0.5 s in
            // SetPlayer.
            StartCoroutine (SetPlayer (resourceManager.GetIdPlayersFree ()[counter], angle));

            // The first swipe only counts. The second shows the start button and drops the counter
            // to -9999, so about ten thousand more swipes would be needed to trigger it again.
            if (chooseTimeCounter < 1)
            {
                chooseTimeCounter++;
            } else {
                StartCoroutine (gameManager.ShowStartButton ());
                chooseTimeCounter -= 10000;
            }
        }).AddTo (this);
        

        StartCoroutine (DelayStart ());
    }

    IEnumerator DelayStart ()
    {
        // Waits one frame before loading the saved id, which defaults to "boy".
        yield return null;

        StartCoroutine (SetPlayer (SaveData.GetString ("playerId", "boy")));
    }

    // Generate player.
    IEnumerator SetPlayer (string id, float angle = 0)
    {        
        yield return new WaitForSeconds (0.1f);

        // Requires an existing child 0; the new character takes its position. Destroy is deferred,
        // so the old object is still child 0 for the rest of this frame.
        Vector3 pos = transform.GetChild (0).position;
        Destroy (transform.GetChild (0).gameObject);

        for (int i = 0; i < characters.Length; i++)
        {
            if (characters[i].GetComponent<AnimalController> () != null && characters[i].GetComponent<AnimalController> ().id == id)
            {
                player = Instantiate (characters[i], pos, Quaternion.identity, transform);
                player.GetComponent<AnimalController> ().isPlayer = true;
                player.GetComponent<AnimalController> ().ManualStart ();

                playerChanged.OnNext (player);
            } else if (characters[i].GetComponent<PlayerController> () != null && characters[i].GetComponent<PlayerController> ().id == id)
            {
                player = Instantiate (characters[i], pos, Quaternion.identity, transform);

                playerChanged.OnNext (player);
            }
        }

        // If nothing was instantiated in the loop, characters[0] is used, but the requested id is
        // still saved below.
        if(transform.childCount == 1) // the old player is a child until the frame ends
        {
           player = Instantiate (characters[0], pos, Quaternion.identity, transform);

           playerChanged.OnNext (player);
        }

        SaveData.SetString ("playerId", id);

        player.transform.DORotate (Vector3.up * angle, 0.5f, RotateMode.FastBeyond360).SetEase (Ease.OutCubic);
    }

    /// <summary>
    /// Does nothing if the current character has neither controller, and fails if no character has
    /// been created yet.
    /// </summary>
    public void PlayAction (int n)
    {
        if (player.GetComponent<PlayerController> () != null)
        {
            player.GetComponent<PlayerController> ().actionStream.OnNext (n);
        }
        else if (player.GetComponent<AnimalController> () != null)
        {
            player.GetComponent<AnimalController> ().actionStream.OnNext (n);
        }
    }

    /// <summary>
    /// Spawns successFX on the ground under the player at y = 0. Indices 3, 2 and 1 pick the effect
    /// size, from largest to smallest.
    /// </summary>
    public void ShowRate (int rateIndex)
    {
        Vector3 goPos = new Vector3 (player.transform.position.x, 0, player.transform.position.z);
        float duration = 1f;
        GameObject go = Instantiate (successFX, goPos, Quaternion.identity);

        // 애니메이션 추가
        if (rateIndex == 3)
        {
            PlayAwesome (go, duration);
        }
        else if (rateIndex == 2)
        {
            PlayBrilliant (go, duration);
        }
        else if (rateIndex == 1)
        {
            PlayCool (go, duration);
        }
    }

    void PlayAwesome (GameObject go, float duration)
    {
        // Starts flat, with only y set, then spreads X and Z to 16 over 2 s while the material
        // fades to clear in 1 s. The object is removed once the spread ends.
        go.transform.localScale = Vector3.up * 0.5f;
        go.transform.DOScaleX (16, duration * 2f).SetEase (Ease.OutExpo);
        go.transform.DOScaleZ (16, duration * 2f).SetEase (Ease.OutExpo);
        go.GetComponent<Renderer> ().material.DOColor (Color.clear, duration).SetEase (Ease.InCubic);
        Destroy (go, duration * 2f);
    }
    
    void PlayBrilliant (GameObject go, float duration)
    {
        // Spreads to 1 over 1 s and fades in 1 s, then is destroyed at 1.5 s so the fade has
        // finished.
        go.transform.localScale = Vector3.up * 0.3f;
        go.transform.DOScaleX (1, duration).SetEase (Ease.OutExpo);
        go.transform.DOScaleZ (1, duration).SetEase (Ease.OutExpo);
        go.GetComponent<Renderer> ().material.DOColor (Color.clear, duration).SetEase (Ease.InCubic);
        Destroy (go, duration * 1.5f);
    }

    void PlayCool (GameObject go, float duration)
    {
        go.transform.localScale = Vector3.up * 0.2f;
        go.transform.DOScaleX (0.5f, duration).SetEase (Ease.OutExpo);
        go.transform.DOScaleZ (0.5f, duration).SetEase (Ease.OutExpo);
        go.GetComponent<Renderer> ().material.DOColor (Color.clear, duration).SetEase (Ease.InCubic);
        Destroy (go, duration * 1.5f);
    }

    public void PlayBad ()
    {
        if (player.GetComponent<PlayerController> () != null)
        {
            player.GetComponent<PlayerController> ().PlayBad ();
        }
        else if (player.GetComponent<AnimalController> () != null)
        {
            player.GetComponent<AnimalController> ().PlayBad ();
        }
    }

    public void Coin ()
    {
        if (player.GetComponent<PlayerController> ())
        {
            player.GetComponent<PlayerController> ().Coin ();
        }
        else if (player.GetComponent<AnimalController> ())
        {
            player.GetComponent<AnimalController> ().Coin ();
        }
    }

    public void PlayFail ()
    {
        if (player.GetComponent<PlayerController> ())
        {
            player.GetComponent<PlayerController> ().PlayFail ();
        }
        else if (player.GetComponent<AnimalController> ())
        {
            player.GetComponent<AnimalController> ().PlayFail ();
        }
    }

    public void PlayWalk ()
    {
        if (player.GetComponent<PlayerController> ())
        {
            player.GetComponent<PlayerController> ().PlayWalk ();
        }
        else if (player.GetComponent<AnimalController> ())
        {
            player.GetComponent<AnimalController> ().PlayWalk ();
        }
    }

    public GameObject GetPlayer ()
    {
        // Reads child 0 rather than the player field. During the frame of a swap this is still the
        // old character.
        return transform.GetChild (0).gameObject;
    }

    public bool isBlinking()
    {
        // Only PlayerController reports blinking, so animals always give false.
        bool isBlinking = false;
        if (player.GetComponent<PlayerController> () != null)
        {
            isBlinking = player.GetComponent<PlayerController> ().isBlinking;
        }

        return isBlinking;
    }

    public void PlayMemberAction(int n)
    {
        playerActionStream.OnNext (n);
    }
}
