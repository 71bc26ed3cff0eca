/*
 * Turns raw touch and Escape-key input into numeric direction events and tap events, and publishes
 * them on UniRx subjects and on other controllers' streams. Start subscribes two per-frame
 * observables that stay alive until this component is destroyed. Two per-finger latch arrays make
 * each drag fire at most one horizontal-nudge event and one directional swipe until that finger
 * lifts. The enableInteraction flag silences only this class's own swipe and tap subjects, while
 * the camera-independent beat stream, the screen stream, the tutorial and the back key still
 * receive events.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using System.Linq;

public class TouchManager : MonoBehaviour
{
    public Subject<int> swipeStream = new Subject<int>();
    public Subject<int> swipeHorizontalStream = new Subject<int>();
    public Subject<Unit> tapStream = new Subject<Unit>();
    public Subject<Unit> tapBackKeyStream = new Subject<Unit>();

    public bool enableInteraction = true;

    public RecordManager recordManager;
    public GameManager gameManager;
    public BattleManager battleManager;
    public ScreenController screenController;
    public CameraController cameraController;

    public TutorialController tutorialController;

    void Start()
    {
        // Latch arrays are indexed by fingerId, so finger ids must be below 100. isTouched latches
        // the thresholded swipe, and isTouchedChara latches the direction nudge.
        bool[] isTouched = new bool[100];
        bool[] isTouchedChara = new bool[100];
        Observable.EveryUpdate()
            .Where(_ => !EventSystem.current.IsPointerOverGameObject() && Input.touchCount > 0)
            .Select(touches => Input.touches)
            .Where(touches => !EventSystem.current.IsPointerOverGameObject(touches[0].fingerId))
            .Subscribe(touches =>
            {
                GUI.FocusControl(string.Empty);
                for (int i = 0; i < touches.Length; i++)
                {
                    var touch = touches[i];
                    if (touch.phase == TouchPhase.Began)
                        Tap();
                    if (touch.phase == TouchPhase.Moved)
                    {
                        // Any nonzero horizontal movement fires here, with no threshold or axis
                        // test, once per drag.
                        if (touch.deltaPosition.x > 0 && !isTouchedChara[touch.fingerId])
                        {
                            isTouchedChara[touch.fingerId] = true;
                            SwipeHorizontal(6);
                        }
                    }
                    if (touch.phase == TouchPhase.Moved)
                    {
                        if (touch.deltaPosition.x < 0 && !isTouchedChara[touch.fingerId])
                        {
                            isTouchedChara[touch.fingerId] = true;
                            SwipeHorizontal(4);
                        }
                    }
                    if (touch.phase == TouchPhase.Moved)
                    {
                        // A move counts as horizontal when 80% of |dx| exceeds |dy|. A delta of
                        // (30, 10) gives 24 > 10, and 30 > 20, so it fires 6; in the same frame
                        // the nudge above also fired 6.
                        if (Mathf.Abs(touch.deltaPosition.x) * 0.8f > Mathf.Abs(touch.deltaPosition.y))
                        {
                            if (touch.deltaPosition.x > 20 && !isTouched[touch.fingerId])
                            {
                                isTouched[touch.fingerId] = true;
                                SwipeTo(6);
                            }
                        }
                    }
                    if (touch.phase == TouchPhase.Moved)
                    {
                        if (Mathf.Abs(touch.deltaPosition.x) * 0.8f > Mathf.Abs(touch.deltaPosition.y))
                        {
                            if (touch.deltaPosition.x < -20 && !isTouched[touch.fingerId])
                            {
                                isTouched[touch.fingerId] = true;
                                SwipeTo(4);
                            }
                        }
                    }
                    if (touch.phase == TouchPhase.Moved)
                    {
                        // For (10, 30), 8 < 30 makes it vertical, and 30 > 20 fires 8. If 0.8·|dx|
                        // equals |dy| exactly, neither axis matches.
                        if (Mathf.Abs(touch.deltaPosition.x) * 0.8f < Mathf.Abs(touch.deltaPosition.y))
                        {
                            if (touch.deltaPosition.y > 20 && !isTouched[touch.fingerId])
                            {
                                isTouched[touch.fingerId] = true;
                                SwipeTo(8);
                            }
                        }
                    }
                    if (touch.phase == TouchPhase.Moved)
                    {
                        if (Mathf.Abs(touch.deltaPosition.x) * 0.8f < Mathf.Abs(touch.deltaPosition.y))
                        {
                            if (touch.deltaPosition.y < -20 && !isTouched[touch.fingerId])
                            {
                                isTouched[touch.fingerId] = true;
                                SwipeTo(2);
                            }
                        }
                    }

                    // Clearing both latches here is what lets the next drag by this finger fire
                    // again.
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        isTouched[touch.fingerId] = false;
                        isTouchedChara[touch.fingerId] = false;
                    }
                }
            })
            .AddTo(this);

        // Tap
        Observable.EveryUpdate()
            .Where(_ => Input.GetKeyDown(KeyCode.Escape))
            .Subscribe(_ => TapBackKey())
            .AddTo(this);

    }
    void SwipeTo(int direction)
    {
        if (enableInteraction)
        {
            swipeStream.OnNext(direction);
            cameraController.cameraInteractiveStream.OnNext(direction);
        }
        // The beat stream receives the direction even while interaction is disabled.
        recordManager.animalBeatStream.OnNext(direction);

    }
    void SwipeHorizontal(int direction)
    {
        if (enableInteraction)
        {
            swipeHorizontalStream.OnNext(direction);
        }
    }

    void Tap()
    {
        if (enableInteraction)
        {
            tapStream.OnNext(Unit.Default);
        }
        // The screen stream gets Input.mousePosition rather than the touch's own position, and it
        // is not gated by enableInteraction.
        screenController.screenInteractiveStream.OnNext(Input.mousePosition);
        // Taps reach the tutorial while isTutorialDone is still 0.
        if (SaveData.GetInt("isTutorialDone", 0) == 0)
        {
            tutorialController.tapScreen.OnNext(Unit.Default);
        }
    }

    void TapBackKey()
    {
        // Not gated by enableInteraction, so the back key always publishes.
        tapBackKeyStream.OnNext(Unit.Default);
    }

}
