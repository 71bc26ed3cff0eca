/*
 * Drives a scripted tutorial across battle turns, using battleData.turnNum as the step index. In
 * Start it listens to the beat counter and animates a guide finger for each note in the current
 * score. Each message method starts a coroutine that shows localized text after 2 s and sets
 * phaseCounter. ShowNextText is driven by screen taps while text is up; it steps textCounter
 * through the phase and signals EndMessage on tutorialState when the phase is done. Clear and Fail
 * record the result that StartMessage reads on the next turn. The skip button, or the end of the
 * last phase, calls EndTutorial.
 */
using System;
using UniRx;
using System.Collections;
using UnityEngine.Analytics;




public class TutorialManager : UnityEngine.MonoBehaviour
{

    GameManager gameManager;
    public ScreenController screenController;

    public TutorialController tutorialController;

    /// <summary>
    /// Holds the latest message coroutine, so EndTutorial can stop a message that is still waiting
    /// to appear.
    /// </summary>
    IEnumerator coroutine;
    /// <summary>
    /// Set immediately by ShowFinger and HideFinger, even though the actual hide runs after a
    /// delay. EndTutorial reads it to decide whether to hide the finger at once.
    /// </summary>
    bool isShowingFinger;

    public enum StateTrigger
    {
        None,
        Start,
        FailTurn,
        EndCoinTurn,
        EndMessage,
        End,
    }

    /// <summary>
    /// Outgoing signals for other components. This class emits Start, FailTurn, EndCoinTurn,
    /// EndMessage and End here, but not None.
    /// </summary>
    public Subject<StateTrigger> tutorialState = new Subject<StateTrigger>();

    /// <summary>
    /// textCounter counts taps within the current phase, and phaseCounter selects which message
    /// sequence ShowNextText advances. Both are reset to 0 when a sequence finishes.
    /// </summary>
    int textCounter;
    int phaseCounter;
    public BattleData battleData;
    public BattleDifficulty battleDifficulty;


    public TouchManager touchManager;


    void Start()
    {

        gameManager = UnityEngine.Camera.main.GetComponent<GameManager>();

        touchManager = UnityEngine.Camera.main.GetComponent<TouchManager>();

        // Fires on each beat tick, delayed by half a sixteenth-beat step. It only runs while the
        // tutorial is active, a score is loaded and the battle is playing, played or prepared. The
        // Select turns the global counter into a position relative to beatIndexOfFirstBeat,
        // wrapping by the BGM length. With a first beat of 10 and a length of 64, tick 12 maps to
        // 2 and tick 5 maps to 59.
        gameManager.BeatCounter
            .Delay(TimeSpan.FromSeconds(GameManager.TimePer16Beat / 2f))
            .Where(_ => battleData.isTutorial && battleData.score != null && (battleData.battleState.Value == BattleState.PlayerPlaying || battleData.battleState.Value == BattleState.PlayerPlayed || battleData.battleState.Value == BattleState.Prepared))
            .Select(n => (n - battleData.beatIndexOfFirstBeat >= 0) ? n - battleData.beatIndexOfFirstBeat : (n - battleData.beatIndexOfFirstBeat + GameManager.BeatOfBGMLength))
            .Subscribe(beat =>
            {
                // The bounds check comes first, because the wrapped position can exceed the score
                // length. A positive score value marks a note and selects the finger animation.
                if ((beat < battleData.score.Length) && (battleData.score[beat] > 0))
                {
                    AnimateFinger(battleData.score[beat]);
                    // On turn 1 the manager itself pushes a tap into touchManager.tapStream for
                    // each note. Player interaction stays disabled through turn 1, because both
                    // StartMessage's turn-0 branch and ChangeTurn turn it off.
                    if (battleData.turnNum == 1)
                    {
                        touchManager.tapStream.OnNext(Unit.Default);
                    }
                }

                // Fires once: incrementing turnNum to 6 stops this condition from matching on
                // later ticks.
                if (battleData.turnNum == 5 && beat == 14)
                {
                    tutorialState.OnNext(StateTrigger.EndCoinTurn);
                    SixthMessage();
                    battleData.turnNum++;
                }
            }).AddTo(gameObject);
               

        // Taps advance the message only while the controller reports that text is showing.
        tutorialController.tapScreen
            .Where(_ => tutorialController.isTextState)
            .Subscribe(_ => { ShowNextText(); } );
        // Skipping records the analytics event and jumps straight to EndTutorial, from any phase.
        tutorialController.tapSkipButton.Subscribe(_ =>
        {
            AnalyticsEvent.TutorialSkip();
            EndTutorial();
        });
    }

    /// <summary>
    /// Turn 0 opens the welcome text with input disabled. Turn 1 re-enables touch input before its
    /// check. Turns 1 to 3 continue only if Clear set isSuccessTutorialTask, and otherwise emit
    /// FailTurn. Turn 4 always shows the coin-turn message, and other turn numbers do nothing.
    /// </summary>
    public void StartMessage()
    {
        if (battleData.turnNum == 0)
        {
            touchManager.enableInteraction = false;
            FirstMessage();
        }
        else if (battleData.turnNum == 1)
        {
            touchManager.enableInteraction = true;
            if (battleData.isSuccessTutorialTask)
            {
                SecondMessage();
            }
            else
            {
                tutorialState.OnNext(StateTrigger.FailTurn);
            }
        }
        else if (battleData.turnNum == 2)
        {
            if (battleData.isSuccessTutorialTask)
            {
                ThirdMessage();
            }
            else
            {
                tutorialState.OnNext(StateTrigger.FailTurn);
            }
        }
        else if (battleData.turnNum == 3)
        {
            if (battleData.isSuccessTutorialTask)
            {
                FourthMessage();
            }
            else
            {
                tutorialState.OnNext(StateTrigger.FailTurn);
            }
        }
        else if (battleData.turnNum == 4) // coin turn
        {
            FifthMessage();
        }
    }

    /// <summary>
    /// Loads the score for one below turnNum, so turnNum 3 fetches tutorial score 2. Interaction
    /// stays off through turn 1.
    /// </summary>
    public void ChangeTurn()
    {
        // turnがここに来る時には成否確定 turnは+1された状態
        battleData.score = battleDifficulty.GetTutorialScore(battleData.turnNum - 1);

        if (battleData.turnNum <= 1)
        {
            touchManager.enableInteraction = false;
        }
    }

    /// <summary>
    /// Marks the task as passed for StartMessage. On turn 4 it also hides the finger before the
    /// score is cleared.
    /// </summary>
    public void Clear() 
    {
        battleData.isSuccessTutorialTask = true;
        if (battleData.turnNum == 4)
        {
            HideFinger();
        }
        StartCoroutine(LateClear());
    }

    /// <summary>
    /// After 0.2 s, swaps in an empty 16-step score so the beat subscription stops finding notes.
    /// </summary>
    IEnumerator LateClear()
    {
        yield return new UnityEngine.WaitForSeconds(0.2f);
        battleData.score = battleDifficulty.GetEmptyScore(16);
    }

    /// <summary>
    /// Records the failure and steps turnNum back by one. It then empties the score immediately,
    /// rather than after a delay as Clear does.
    /// </summary>
    public void Fail()
    {
        battleData.isSuccessTutorialTask = false;
        battleData.turnNum--;
        battleData.score = battleDifficulty.GetEmptyScore(16);
        StartCoroutine(LateFail());
    }

    IEnumerator LateFail()
    {
        yield return new UnityEngine.WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Besides starting the welcome text, it saves difficulty 0. That makes AnimateFinger use the
    /// plain tap animation until ThirdMessageCoroutine saves 1.
    /// </summary>
    public void FirstMessage() // Welcome 
    {
        tutorialController.ShowSkipButton();

        AnalyticsEvent.TutorialStart();
        coroutine = FirstMessageCoroutine();
        StartCoroutine(coroutine);
        tutorialState.OnNext(StateTrigger.Start);
        SaveData.SetInt("difficulty", 0);

    }

    /// <summary>
    /// The controller object is activated before the 2 s wait; phaseCounter becomes 1 only when the
    /// text appears.
    /// </summary>
    IEnumerator FirstMessageCoroutine() 
    {
        tutorialController.gameObject.SetActive(true);
        yield return new UnityEngine.WaitForSeconds(2f);
        phaseCounter = 1;
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_WELCOME"));
    }

    public void SecondMessage() // follow normal beats
    {
        coroutine = SecondMessageCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator SecondMessageCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(2f);
        phaseCounter = 2;
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_REMEMBERCAREFULLY"));
      
    }

    public void ThirdMessage()
    {
        coroutine = ThirdMessageCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator ThirdMessageCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(2f);
        // Saving difficulty 1 here switches AnimateFinger from taps to swipe gestures for later
        // notes.
        SaveData.SetInt("difficulty", 1); 
        phaseCounter = 3;
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_GERAT"));
    }

    public void FourthMessage()
    {
        coroutine = FourthMessageCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator FourthMessageCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(2f);
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_KEEPUP"));

        phaseCounter = 4;
    }

    public void FifthMessage()
    {
        coroutine = FifthMessageCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator FifthMessageCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(2f);
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_AWESOME"));

        phaseCounter = 5;
    }

    public void SixthMessage()
    {
        coroutine = SixthMessageCoroutine();
        StartCoroutine(coroutine);
    }

    IEnumerator SixthMessageCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(2f);
        tutorialController.SetActiveTutorialText(true);
        tutorialController.SetText(loc("TUTORIAL_STAGECHANGE"));

        phaseCounter = 6;
    }

    public void ShowFinger()
    {
        tutorialController.ShowFinger();
        isShowingFinger = true;
    }

    /// <summary>
    /// The flag clears immediately, while the actual hide waits 1 s in DelayHideFinger.
    /// </summary>
    public void HideFinger()
    {
        StartCoroutine(DelayHideFinger());
        isShowingFinger = false;
    }

    IEnumerator DelayHideFinger()
    {
        yield return new UnityEngine.WaitForSeconds(1f);
        tutorialController.HideFinger();
    }

    /// <summary>
    /// At difficulty 0, any note shows a tap. Otherwise the note value picks the gesture: 2 slides
    /// down, 8 slides up, and 4 or 6 slides sideways; any other value shows nothing. A missing
    /// difficulty key reads as 1.
    /// </summary>
    public void AnimateFinger(int beat)
    {
        if (SaveData.GetInt("difficulty", 1) == 0)
        {
            tutorialController.Tap();
        }
        else if (beat == 2)
        {
            tutorialController.SlideDown();
        }
        else if (beat == 8)
        {
            tutorialController.SlideUp();
        }
        else if (beat == 4 || beat == 6)
        {
            tutorialController.SlideSide();
        }
    }

    /// <summary>
    /// Stops any pending message and hides the text, the finger and the skip button. It also
    /// empties the score and saves isTutorialDone as 1. Setting isTutorial to false makes the beat
    /// subscription's filter drop all further ticks.
    /// </summary>
    void EndTutorial() // tutorialを終了してゲームに進む
    {
        StopCoroutine(coroutine);
        coroutine = null;
        
        tutorialController.SetActiveTutorialText(false);

        if (isShowingFinger)
        {
            tutorialController.HideFinger();
        }

        tutorialController.HideSkipButton();

        // 念のため
        battleData.score = battleDifficulty.GetEmptyScore(16);

        SaveData.SetInt("isTutorialDone", 1);
        battleData.isTutorial = false;

        StartCoroutine(EndTutorialCoroutine());

        AnalyticsEvent.TutorialComplete();
    }

    /// <summary>
    /// After 1 s, deactivates the controller, notifies the ChallengeManager on the main camera, and
    /// then emits End.
    /// </summary>
    IEnumerator EndTutorialCoroutine()
    {
        yield return new UnityEngine.WaitForSeconds(1f);
        tutorialController.gameObject.SetActive(false);
        UnityEngine.Camera.main.GetComponent<ChallengeManager>().tutorialFinished.OnNext(Unit.Default);
        tutorialState.OnNext(StateTrigger.End);
    }

    /// <summary>
    /// textCounter is incremented before the checks, so the first tap after a phase opens shows
    /// that phase's second text. The last step of phases 1 to 5 emits EndMessage, hides the text
    /// and resets both counters; phase 1 also shows the finger there. Phase 6 ends the tutorial
    /// instead. Resetting phaseCounter to 0 stops the later if-chains from matching on the same
    /// tap.
    /// </summary>
    public void ShowNextText()
    {
        textCounter++;
        if (phaseCounter == 1 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_PARADEIS"));
        }
        else if (phaseCounter == 1 && textCounter == 2)
        {
            tutorialController.SetText(loc("TUTORIAL_SEEGUIDE"));
        }
        else if(phaseCounter == 1 && textCounter == 3)
        {
            tutorialState.OnNext(StateTrigger.EndMessage);
            tutorialController.SetActiveTutorialText(false);
            ShowFinger();
            phaseCounter = 0;
            textCounter = 0;
        }

        if(phaseCounter == 2 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_LETSTRY"));
        }
        else if (phaseCounter == 2 && textCounter == 2)
        {
            tutorialState.OnNext(StateTrigger.EndMessage);
            tutorialController.SetActiveTutorialText(false);
            phaseCounter = 0;
            textCounter = 0;
        }

        if (phaseCounter == 3 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_NEXTISSWIPE"));
        }
        else if (phaseCounter == 3 && textCounter == 2)
        {
            tutorialController.SetText(loc("TUTORIAL_SWIPETOARROW"));
        }
        else if (phaseCounter == 3 && textCounter == 3)
        {
            tutorialState.OnNext(StateTrigger.EndMessage);
            tutorialController.SetActiveTutorialText(false);
            phaseCounter = 0;
            textCounter = 0;
        }

        if (phaseCounter == 4 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_OTHERSOUND"));
        }
        else if(phaseCounter == 4 && textCounter == 2)
        {
            tutorialController.SetText(loc("TUTORIAL_REMEMBERWITHBODY"));
        }
        else if(phaseCounter == 4 && textCounter == 3)
        {
            tutorialState.OnNext(StateTrigger.EndMessage);
            tutorialController.SetActiveTutorialText(false);
            phaseCounter = 0;
            textCounter = 0;
        }

        if (phaseCounter == 5 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_COINANYWAY"));
        }
        else if (phaseCounter == 5 && textCounter == 2)
        {
            tutorialState.OnNext(StateTrigger.EndMessage);
            tutorialController.SetActiveTutorialText(false);
            phaseCounter = 0;
            textCounter = 0;
        }

        if (phaseCounter == 6 && textCounter == 1)
        {
            tutorialController.SetText(loc("TUTORIAL_CORRECTANDBIG"));
        }
        else if (phaseCounter == 6 && textCounter == 2)
        {
            EndTutorial();
            phaseCounter = 0;
            textCounter = 0;
        }
        // Reports the phase after any reset, so a tap that finishes a sequence logs step 0.
        AnalyticsEvent.TutorialStep(phaseCounter);
    }

	/// <summary>
	/// Looks up the display string for a key through the LocalizationManager singleton.
	/// </summary>
	string loc (string constText)
	{
		return LocalizationManager.instance.GetLocalizedValue (constText);
	}

}
