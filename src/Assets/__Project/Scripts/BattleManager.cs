/*
 * Runs one rhythm battle session. Start subscribes to the shared beat counter, the beat checker's
 * hit, miss, ignore and coin streams, tutorial triggers, popup, pause and result buttons and the
 * UFO obstacle, and those callbacks move battleData.battleState through StandBy, Prepared,
 * EnemyPlaying, PlayerPlaying and PlayerPlayed, or into Bonus, BossCleared, ShowingPopup, Pause,
 * GameOver and Result. In each turn, ShowEnemy spawns an enemy ahead of the player, PrepareBattle
 * marks it Prepared, and ChangeTurn, fired on beat boundaries, switches from the enemy playing its
 * score to the player answering it. Hits lead to Clear or BossAttacked and misses to Failed. Beat
 * indices wrap at GameManager.BeatOfBGMLength, so many tests unwrap a beat by adding that length.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using TapticPlugin;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;

public class BattleManager : MonoBehaviour
{
    private GameManager gameManager;
    private TutorialManager tutorialManager;
    private BeatChecker beatChecker;
    private AdManager adManager;
    private AudioManager audioManager;
    private ChallengeManager challengeManager;


    /// <summary>
    /// Per-battle mutable state shared with TutorialManager. Start replaces it with a new instance
    /// before handing it over, so the tutorial and this class read the same object.
    /// </summary>
    private BattleData battleData = new BattleData();
    /// <summary>
    /// Chooses battle length, enemy and score for each turn. It is also given to TutorialManager.
    /// </summary>
    private BattleDifficulty battleDifficulty = new BattleDifficulty();
    /// <summary>
    /// A turn is a boss turn when turnNum % BossTime == BossTime - 1. With 7 that is turnNum 6, 13,
    /// 20 and so on.
    /// </summary>
    public static int BossTime = 7;

    [SerializeField]
    public PlayersManager playersManager;
    private GameObject player;


    public HUDController hudController;
    public PopupController popupController;
    public ScreenController screenController;
    public MarkerController markerController;
    public PointManager pointManager;

    private CameraController cameraController;
    public MemberController memberControler;
    public ResultController resultController;
    public ObstacleController obstacleController;
    public LoopAnimationController loopAnimationController;
    public TrickController trickController;
    public BuildingController buildingController;
    public LandscapeController landscapeController;

    public DroneController droneController;




    //======================
    //Battle Start
    //======================
    void Start()
    {
        // Every manager is fetched from the main camera's object, so Start needs all of these
        // components on it.
        gameManager = Camera.main.GetComponent<GameManager>();
        cameraController = Camera.main.GetComponent<CameraController>();
        tutorialManager = Camera.main.GetComponent<TutorialManager>();
        beatChecker = Camera.main.GetComponent<BeatChecker>();
        adManager = Camera.main.GetComponent<AdManager>();
        audioManager = Camera.main.GetComponent<AudioManager>();
        challengeManager = Camera.main.GetComponent<ChallengeManager>();

        // The new BattleData must be assigned to tutorialManager before any subscription below
        // reads it.
        battleData = new BattleData();
        tutorialManager.battleData = battleData;
        tutorialManager.battleDifficulty = battleDifficulty;

        player = playersManager.GetPlayer();
        // player is swapped whenever PlayersManager reports a new one. Many callbacks below read
        // player.transform and depend on it being set.
        playersManager.playerChanged.Subscribe(go => {
            player = go;
            if (player == null)
            {
                Debug.Log("player: null");
            }
        });

        // Tutorial mode is on while the saved isTutorialDone flag is 0 or has never been saved.
        battleData.isTutorial = SaveData.GetInt("isTutorialDone", 0) == 0 ? true : false;

        // These iterators are only created here, not started. The fields are overwritten whenever
        // the matching coroutine is actually started.
        delayStart = DelayStart(0);
        delayClear = DelayClear();
        delayShowEnemy = LateShowEnemy(0);

        // Leaving Prepared happens only on the first beat of a 16-beat bar (0, 16, 32...), and
        // ChangeTurn then moves to EnemyPlaying.
        gameManager.BeatCounter
            .Where(n => n % 16 == 0 && battleData.battleState.Value == BattleState.Prepared)
            .Subscribe(n =>
            {
                ChangeTurn(n);
            });

        // Ends the enemy half once the beat reaches beatIndexOfFirstBeat + score.Length. A counter
        // that has wrapped below the first beat is unwrapped first. If BeatOfBGMLength were 64,
        // with a first beat of 56 and a score length of 16, beat 8 becomes 72 and matches.
        gameManager.BeatCounter
            .Where(_ => battleData.battleState.Value == BattleState.EnemyPlaying)
            .Where(n => (n < battleData.beatIndexOfFirstBeat ? n + GameManager.BeatOfBGMLength : n) == (battleData.beatIndexOfFirstBeat + battleData.score.Length))
            .Subscribe(n =>
            {
                ChangeTurn(n);
            });

        // camera休憩モード

        gameManager.BeatCounter
            .Delay(System.TimeSpan.FromSeconds(GameManager.TimePer16Beat / 2f))
            .Where(_ => battleData.battleState.Value == BattleState.EnemyPlaying)
            .Where(n => (n < battleData.beatIndexOfFirstBeat ? n + GameManager.BeatOfBGMLength : n) == (battleData.beatIndexOfFirstBeat + battleData.score.Length - 4) && battleData.enemys.Count() > 0)
            .Subscribe(n_ =>
            {
                // Four beats before the enemy's score ends, delayed by half of TimePer16Beat, the
                // camera moves to the player-turn view. It passes turnNum - 1 because ChangeTurn
                // already advanced turnNum when the enemy half began.
                cameraController.PlayerTurn(battleData.enemys.Last().transform.position, player.transform.position, battleData.score.Length, battleData.turnNum - 1, battleData.isBoss, battleDifficulty.GetDifficultyIndex());
            });


        // scratch予告
        gameManager.BeatCounter
            .Delay(System.TimeSpan.FromSeconds(GameManager.TimePer16Beat / 2f))
            .Where(n => n % 16 == 14)
            .Subscribe(n =>
            {
                // Plays the scratch cue on bar position 14, two beats before a bar starts. In
                // Prepared it always plays because the next bar starts the enemy turn. In
                // PlayerPlaying it plays only if the player's part ends two beats later. In
                // StandBy with no score yet it plays only if the battle started at bar position 14
                // or 15.
                int beatLength = battleDifficulty.GetBattleLength(battleData.turnNum);

                if (battleData.battleState.Value == BattleState.Prepared)
                {
                    audioManager.PlayScratch(beatLength);
                }
                else
                {
                    if (battleData.score != null && battleData.battleState.Value == BattleState.PlayerPlaying)
                    {
                        if ((n < battleData.beatIndexOfFirstBeat ? n + GameManager.BeatOfBGMLength : n) == battleData.beatIndexOfFirstBeat + battleData.score.Length - 2)
                        {
                            audioManager.PlayScratch(beatLength);
                        }

                    }
                    else if (battleData.score == null && battleData.battleState.Value == BattleState.StandBy)
                    {
                        if (battleData.startBeat % 16 >= 14)
                        {
                            audioManager.PlayScratch(beatLength);
                        }
                    }

                }
            });


        // 敵ビート再生
        gameManager.BeatCounter
            .Delay(System.TimeSpan.FromSeconds(GameManager.TimePer16Beat / 2f))
            .Where(_ => battleData.battleState.Value == BattleState.EnemyPlaying || battleData.battleState.Value == BattleState.PlayerPlaying)
            .Select(n => n - battleData.beatIndexOfFirstBeat >= 0 ? n - battleData.beatIndexOfFirstBeat : n - battleData.beatIndexOfFirstBeat + GameManager.BeatOfBGMLength)
            .Subscribe(beat => PlayEnemyBeat(beat))
            .AddTo(this);

        // 成功ビート確認
        beatChecker.successBeatStream.Subscribe((n) =>
        {


            // n[0] is the wrapped beat index that was hit and n[1] is the rate. 3 is the top rate:
            // it gets the stronger haptic and is the only rate that keeps isOnlyAwesome.
            GameObject markerNum = markerController.SuccessBeatMarker(n[0]);
            hudController.ShowRate(markerNum, n[1]);
            playersManager.ShowRate(n[1]);

            // Removing the answered beat lets the emptiness check at the end of this callback
            // detect that every enemy beat has been hit.
            beatChecker.enemyBeats.Remove(n[0]);

            // eachRate is indexed from its end, so with a length of 3 a rate of 3 counts in slot 0
            // and a rate of 1 in slot 2. The rate must lie between 1 and the array length.
            battleData.eachRate[battleData.eachRate.Length - n[1]]++;

            challengeManager.rateGetObserver.OnNext(n[1]);

            battleData.comboCounter.Value++;

            // 演出
            if (n[1] == 3)
            {
                TapticManager.Impact(ImpactFeedback.Medium);
            }
            else
            {
                TapticManager.Impact(ImpactFeedback.Light);
            }

            buildingController.Jump();
            landscapeController.FlashRoad();
            audioManager.PlaySuccessClap(n[1]);

            if(n[1] < 3)
            {
                battleData.isOnlyAwesome = false;
            }

            // On a boss every hit deals damage, and BossAttacked does its own check for remaining
            // beats. A normal enemy is cleared only when its last beat is hit.
            if(battleData.isBoss)
            {
                BossAttacked();
            }else if(beatChecker.enemyBeats.Count() == 0)
            {
                Clear();
            }            
        });

        // Wrong beats are split by saved difficulty. At difficulty 0 they count only during
        // PlayerPlaying. At any other difficulty they count in every state. Both subscriptions
        // ignore misses while the player is blinking. nextDifficulty -2 is stored in battleData
        // for later turns.
        beatChecker.failBeatStream.Where(_ => (SaveData.GetInt("difficulty",0) == 0 && battleData.battleState.Value == BattleState.PlayerPlaying && !playersManager.isBlinking())).Subscribe((n) => {
            markerController.FailBeatMarker(n);
            battleData.comboCounter.Value = 0;
            battleData.nextDifficulty = -2;
           
            // Failed resets the turn right away, and LateFail plays the bad-hit feedback 0.7 s
            // later.
            Failed(true);
            StartCoroutine(LateFail());
        });
        beatChecker.failBeatStream.Where(_ => (SaveData.GetInt("difficulty", 0) != 0 && !playersManager.isBlinking())).Subscribe((n) => {

            markerController.FailBeatMarker(n);
            battleData.comboCounter.Value = 0;
            battleData.nextDifficulty = -2;

            Failed(true);
            StartCoroutine(LateFail());
        });

        beatChecker.failBeatStream
            .Where(_ => !playersManager.isBlinking())
            .Delay(System.TimeSpan.FromSeconds(0.7f))
            .Subscribe(n => { 
            }); 

        // A beat the player let pass resets the combo and sets nextDifficulty to 0. If the UFO has
        // already reached the player and no popup is open, it comes over the player. Otherwise it
        // moves closer and the turn fails with the short 0.2 s delay. In the tutorial the UFO is
        // not moved.
        beatChecker.ignoreBeatStream.Subscribe((n) =>
        {
            challengeManager.ignoreBeatObserver.OnNext(Unit.Default);

            battleData.comboCounter.Value = 0;
            battleData.nextDifficulty = 0;

            if (obstacleController.IsUFOReachPlayer.Value && battleData.battleState.Value != BattleState.ShowingPopup)
            {
                if (!battleData.isTutorial)
                {
                    obstacleController.UFOComeOver();
                }
            }
            else
            {
                if (!battleData.isTutorial)
                {
                    obstacleController.UFOComing();
                }
                Failed(false);
            }
            
        });

        // Once the UFO is over the player in any battle state other than None, the game ends
        // through UFOComing.
        obstacleController.IsUFOOverPlayer
            .Where(n => n && battleData.battleState.Value != BattleState.None)
            .Subscribe(n=> {
                UFOComing();
            });


        // コイン成功
        beatChecker.getCoinStream.Subscribe((n) =>
        {           
            markerController.SuccessCoinMarker(n);

            // Owning the coin doubler adds 2 to both the wallet and the battle coin count instead
            // of 1.
            bool hasDoubler = SaveData.GetList<string>("purchasedShopItem", new List<string>()).Contains("coindoubler");
            if (hasDoubler) {
                pointManager.CoinOwned.Value+=2;
                battleData.coinCounter.Value +=2;
            }
            else
            {
                pointManager.CoinOwned.Value++;
                battleData.coinCounter.Value++;
            }

            beatChecker.coinBeats.Remove(n);

            playersManager.Coin();

            TapticManager.Impact(ImpactFeedback.Medium);
            buildingController.Jump();

            // coinCounterWithoutBonus leaves out tutorial coins and coins from the bonus phase. It
            // is the value sent to the coin challenge.
            if (!battleData.isTutorial && battleData.battleState.Value != BattleState.Bonus)
            {
                battleData.coinCounterWithoutBonus++;
                
            }

            challengeManager.coinGetObserver.OnNext(battleData.coinCounterWithoutBonus);
            // Checks whether n falls in the bonus window, allowing for wrap. When first <= last
            // the window is [first, last). Otherwise it runs past the end of the loop. For
            // example, first 60 and last 12 covers 60 to the end and then 0 through 11.
            if(battleData.battleState.Value == BattleState.Bonus && (battleData.bonusIndexFirst <= battleData.bonusIndexLast ? battleData.bonusIndexFirst <= n && n< battleData.bonusIndexLast : battleData.bonusIndexFirst <= n || n< battleData.bonusIndexLast))
            {
                challengeManager.bonusCoinObserver.OnNext(Unit.Default);
            }
        });

        // コイン失敗
        beatChecker.failCoinStream.Subscribe((n) =>
        {

            markerController.FailCoinMarker(n);
        }
        );


        // The bonus phase ends exactly when the counter equals bonusIndexLast, and EndBonus then
        // spawns the next enemy.
        gameManager.BeatCounter.Where(n => battleData.battleState.Value == BattleState.Bonus && n == battleData.bonusIndexLast).Subscribe(_ => {

            EndBonus();
        });


        //===============================
        //Screen Control
        //===============================
        battleData.pointCounter.Subscribe(n => {

            screenController.UpdatePoint(n);
        });

        battleData.comboCounter.Subscribe(n =>
        {
        });


        //===============================
        //Tutorial Control
        //===============================

        tutorialManager.tutorialState.Where(n => n == TutorialManager.StateTrigger.FailTurn).Subscribe((_) => PrepareBattle());
        // The FailTurn trigger above and EndMessage here both rerun PrepareBattle so the tutorial
        // turn starts again on the next bar.
        tutorialManager.tutorialState.Where(n => n == TutorialManager.StateTrigger.EndMessage).Subscribe((_) => PrepareBattle());
        // Ends the tutorial coin turn by setting PlayerPlayed with an all-empty 16-beat score, so
        // the beat logic has a score to index but nothing to play.
        tutorialManager.tutorialState.Where(n => n == TutorialManager.StateTrigger.EndCoinTurn).Subscribe((_) => {
            battleData.battleState.Value = BattleState.PlayerPlayed;
            markerController.DestroyMarkers(0);
            markerController.DestroyCoinMarkers();
            battleData.score = battleDifficulty.GetEmptyScore(16);
        });
        // Tutorial end clears the enemy and markers, puts the battle back to turn 0 outside
        // tutorial mode, and calls Reset. The delayed subscription below then returns to the idle
        // screen.
        tutorialManager.tutorialState.Where(n => n == TutorialManager.StateTrigger.End).Subscribe((_) => {
            DestroyEnemy();
            markerController.DestroyMarkers(0);
            markerController.DestroyCoinMarkers();
            GetComponent<TimeManager>().SaveChangeStageTime();
            battleData.battleState.Value = BattleState.StandBy;
            battleData.turnNum = 0;
            battleData.isTutorial = false;
            Reset();
        });

  

        // Runs 0.5 s after the End trigger, so it comes after the immediate teardown above.
        tutorialManager.tutorialState.Where(n => n == TutorialManager.StateTrigger.End).Delay(System.TimeSpan.FromSeconds(0.5f)).Subscribe((_) => {
            battleData.battleState.Value = BattleState.None;
            memberControler.Breakup(true);
            gameManager.ChangeState(GameState.Idle, 0.5f);
            screenController.ShowScreenUI();
        });


        //=============================
        // popup管理
        //=============================

        popupController.tapShotButton.Subscribe(_ => {
            // After the photo, the camera leaves camera mode and frames a 32-beat player view. The
            // new-face popup is shown and the beat counter restarts at -4.
            popupController.HideTakePicture();
            
            Camera.main.orthographic = true;
            cameraController.isCameraMode = false;
            cameraController.PlayerTurn(battleData.enemys.Last().transform.position, player.transform.position, 32, battleData.turnNum, battleData.isBoss, 0);
            popupController.ShowNewFace(battleData.enemyId);
            gameManager.ResetCounter(-4);
        });

        // Continuing after a new member popup adds the enemy to the group, which spawns the next
        // enemy or starts the bonus after a boss.
        popupController.tapSuccessContinueButton.Subscribe(_ => { 
            battleData.battleState.Value = BattleState.StandBy;
            AddEnemyToMember();
        });

        // Continuing after a failed popup replaces the enemy with a freshly spawned one for the
        // same turn.
        popupController.tapFailedContinueButton.Subscribe(_ => {
            battleData.battleState.Value = BattleState.StandBy;
            DestroyEnemy();
            ShowEnemy();
        });


        // ゲームオーバー
        screenController.tapGameOverEndButton.Subscribe(_ => {
            // The game-over end button and the time-up trigger take the same path: restore the
            // scene, then show the result or complete the challenges.
            SetGameOver(false);
            EndGame();

        });

        screenController.triggerGameOverTimeUp.Subscribe(_ => {
            SetGameOver(false);
            EndGame();

        });

        // The rewarded RetryGame ad resumes from StandBy through LateRetry, which marks the battle
        // as already retried.
        adManager.rewardedStream.Where(n => n == AdManager.AdName.RetryGame).Subscribe(_ => {
            battleData.battleState.Value = BattleState.StandBy;
            StartCoroutine(LateRetry());         
        });

        //resutControl
        resultController.TapRetryButton.Where(_ => battleData.battleState.Value == BattleState.Result).Subscribe((_) => {
            // Restarting from the result screen is allowed only while the state is still Result.
            StartBattle();
            memberControler.Breakup(true);
        });

        resultController.TapHomeButton.Subscribe((_) => {
            ResultToHome();
        });


        // pouseControl

        screenController.tapPauseButton.Subscribe(_ => {
            SetPause(true);
        });

        // Retry from pause hides the pause UI, tears the battle down with EndBattleMode and starts
        // a new one.
        screenController.tapPauseRetryButton.Subscribe(_ => {
            AnalyticsEvent.Custom("RetryFromPause");
            SetPause(false);
            EndBattleMode();
            StartBattle();
        });
        screenController.tapPauseResumeButton.Subscribe(_ => {
           
            ResumePause();
            
        });
      
        screenController.tapPauseHomeButton.Subscribe(_ => {
            AnalyticsEvent.Custom("BackHomeFromPause");
            TapHomeButton();
        });

        // The next button goes home when reached from pause and to the result screen otherwise.
        screenController.tapNextButton.Subscribe(_ => {
            if(battleData.battleState.Value == BattleState.Pause)
            {
                BackToHomeViaPause();
            }
            else
            {
                StartCoroutine(ShowResult());
            }
        });

      

        //===================================
        // ビート時の処理
        //===================================
        playersManager.playerActionStream.
            Where(_ => battleData.isBoss && (battleData.battleState.Value == BattleState.PlayerPlaying || battleData.battleState.Value == BattleState.EnemyPlaying || battleData.battleState.Value == BattleState.Bonus))
            .Subscribe(n => {

            // During the boss fight and its bonus, every member animal that is not an enemy copies
            // each player action.
            for (int i = 0; i < memberControler.transform.childCount; ++i)
            {
                if (!memberControler.transform.GetChild(i).GetComponent<AnimalController>().isEnemy)
                {
                    memberControler.transform.GetChild(i).GetComponent<AnimalController>().PlayAction(n);
                }
            }



        }).AddTo(this);

            playersManager.playerActionStream
            .Subscribe(n => {

            

            // Drops a tulip marker at the player's current z for every action.
            markerController.ShowTulip(player.transform.position.z, n);
            

        });


        // Records each action in the 16-slot playerBeat buffer at the current bar position. The
        // bounds check skips the write when the buffer is missing or the index is out of range.
        playersManager.playerActionStream.Where(_ => (gameManager.gameState.Value == GameState.Battle) && !battleData.isTutorial).Subscribe(n => {
            int playerBeat = gameManager.BeatCounter.Value % 16;

            if(battleData.playerBeat != null && 0<= playerBeat && playerBeat < battleData.playerBeat.Length)
            {
                battleData.playerBeat[playerBeat] = n;
            }


        });

        // At each bar start, the previous bar's actions are scored as tricks, the buffer is
        // cleared, and the player's z is projected forward by WalkSpeed times half of
        // TimePer16Beat. BonusTime uses that projection as its base position.
        gameManager.BeatCounter.Where(n => n % 16 == 0 && gameManager.gameState.Value == GameState.Battle && !battleData.isTutorial).Subscribe(n => {
            trickController.CheckTrick(battleData.playerBeat, battleData);

            battleData.playerBeat = battleDifficulty.GetEmptyScore(16);
            battleData.playerPosZOfEvery16 = player.transform.position.z + GameManager.WalkSpeed.Value * GameManager.TimePer16Beat / 2;

        });


        //移動
        GameManager.WalkSpeed.Where(n => n > 0.1f).Subscribe(_ => {

            if(markerController == null)
            {
                Debug.Log("markerController null");
            }

            if(player == null)
            {
                Debug.Log("player null");
            }

            if(gameManager.BeatCounter == null)
            {
                Debug.Log("gameManager.BeatCounter null");
            }

            // While the player is walking, markers are moved to follow the player's z and the
            // current beat.
            markerController.MoveMarker(player.transform.position.z, gameManager.BeatCounter.Value);
        }).AddTo(this);

        // リモートアップデート
        RemoteSettings.Updated += new RemoteSettings.UpdatedEventHandler(HandleRemoteUpdate);
    }

    /// <summary>
    /// Resets battle data and difficulty and records startBeat, which the StandBy scratch cue
    /// checks. It then spawns the first enemy.
    /// </summary>
    public void StartBattle()
    {

        battleData.StartBattle();
        battleData.battleState.Value = BattleState.StandBy;
        battleDifficulty.ResetDifficulty();

        battleData.startBeat = gameManager.BeatCounter.Value;


        ShowEnemy();

        cameraController.isCameraMode = false;

        obstacleController.UFOIdle();

        if (!battleData.isTutorial)
        {

            if (Screen.width > Screen.height)
            {
                // The battle UI is activated with a delay of 32 × TimePer16Beat in landscape and 2
                // × TimePer16Beat in portrait.
                screenController.SetActiveBattleUI(true, GameManager.TimePer16Beat * 32);
            }
            else
            {
                screenController.SetActiveBattleUI(true, GameManager.TimePer16Beat * 2);
            }

            // Challenges are shown only up to player level 30.
            if (SaveData.GetInt("playerLevel", 0) <= 30)
            {
                challengeManager.ShowAndHideChallenges();

            }
            Camera.main.GetComponent<ChallengeManager>().tutorialFinished.OnNext(Unit.Default);
            
        }
        else
        {
            // In the tutorial run, a GameStart analytics event is sent carrying the saved
            // difficulty.
            var param = new Dictionary<string, object>();
            param.Add("difficluty", SaveData.GetInt("difficulty", 0));
            AnalyticsEvent.GameStart(param);
        }



    }


    /// <summary>
    /// Spawns the enemy for the current turnNum and decides how the turn starts.
    /// </summary>
    private void ShowEnemy()
    {

        battleData.enemys.Clear();

        // Bossかどうかの確認
        battleData.isBoss = battleData.turnNum % BossTime == BossTime - 1 ? true : false;

        if (battleData.isBoss)
        {
            memberControler.SetAllVolume();
            battleData.bossHP = 1f;
            screenController.bossHPRate = battleData.bossHP;
        }

        // 行動数の確認
        int beatLength = battleData.isTutorial ? 16 : battleDifficulty.GetBattleLength(battleData.turnNum);

        // 出す敵の確認
        battleData.enemyId = battleDifficulty.GetEnemyIndex(beatLength);

        // 敵を出す
        Vector3 enemyPos = new Vector3(0, 0, player.transform.position.z + GameManager.NormalSpeed * GameManager.TimePer16Beat * beatLength);
        // enemyPos is the distance covered at NormalSpeed in beatLength steps of TimePer16Beat, so
        // a 16-beat turn places the enemy 16 steps ahead of the player.
        GameObject enemy = memberControler.InstantiateEnemy(battleData.enemyId, enemyPos, battleData.isBoss);
        battleData.enemys.Add(enemy);

        // アイコンのNewアイコンチェック
        if (SaveData.GetClass<ListItemData>(battleData.enemyId, new ListItemData()).ownedNum < 1 && !battleData.isTutorial)
        {
            // The New icon appears only for an enemy the player has never owned, and never in the
            // tutorial.
            hudController.SetActiveNewIcon(true, battleData.enemys.First());
        }
        else
        {
            hudController.SetActiveNewIcon(false, battleData.enemys.First());
        }


        // ボス
        if (battleData.isBoss)
        {
            screenController.ShowBossHP();
        }


        // カメラを動かす
        if (battleData.battleState.Value != BattleState.Pause)
        {
            // While paused the camera is left alone, and CameraFromPause reframes it on resume.
            cameraController.EnemyTurn(enemyPos, player.transform.position, beatLength, battleData.turnNum, battleData.isBoss);
        }


        // 一つ目の行動を確認
        if (battleData.isTutorial)
        {
            tutorialManager.StartMessage();
        }
        else
        {
            // The first battle waits 16 × TimePer16Beat and a boss 8 × TimePer16Beat before
            // PrepareBattle. Other turns prepare at once unless paused, in which case ResumePause
            // prepares them. The stored delayStart lets SetPause and Reset stop a pending start.
            if (battleData.isFirstBattle)
            {
                battleData.isFirstBattle = false;
                delayStart = DelayStart(GameManager.TimePer16Beat * 16);
                StartCoroutine(delayStart);
            }
            else if (battleData.isBoss)
            {
                delayStart = DelayStart(GameManager.TimePer16Beat * 8);
                StartCoroutine(delayStart);
            }
            else
            {
                if (battleData.battleState.Value != BattleState.Pause)
                {
                    PrepareBattle();
                }
            }
        }

      
    }

    private IEnumerator delayStart;

    IEnumerator DelayStart(float time)
    {
        yield return new WaitForSeconds(time);

        PrepareBattle();
    }

    //事前準備
    void PrepareBattle(bool _isRetryGetting = false)
    {

        // Marks the turn Prepared, and the next bar boundary then starts the enemy half.
        battleData.PrepareBattle(_isRetryGetting);
        battleData.battleState.Value = BattleState.Prepared;
    }

    //攻守交替
    void ChangeTurn(int currentBeatIndex)
    {
        //攻守交替
        if (battleData.battleState.Value == BattleState.EnemyPlaying)
        {
            // Toggles turns. EnemyPlaying becomes PlayerPlaying, and any other state becomes
            // EnemyPlaying. Only when entering EnemyPlaying are obstacles set (outside the
            // tutorial), a new score generated and turnNum advanced. While a turn plays, turnNum
            // is therefore one ahead of the turn it shows.
            battleData.battleState.Value = BattleState.PlayerPlaying;
            loopAnimationController.IncrementItemLength(Mathf.FloorToInt(battleData.turnNum));
        }
        else
        {
            battleData.battleState.Value = BattleState.EnemyPlaying;
        }

        // バトルデータの更新
        if (battleData.battleState.Value == BattleState.EnemyPlaying)
        {
            if (!battleData.isTutorial)
            {
                battleData.SetObstable(droneController, cameraController);
            }
            battleData.DetectScore(battleDifficulty);
            battleData.turnNum++;
        }

        // バトルデーターの後処理
        battleData.ChangeTurn(currentBeatIndex, player);
        // dontChangeScore, set by SetPause, is cleared only after battleData.ChangeTurn has run
        // with it.
        battleData.dontChangeScore = false;


        if (battleData.isTutorial)
        {
            tutorialManager.ChangeTurn();
        }

        if (battleData.battleState.Value == BattleState.EnemyPlaying && battleData.enemys.Count() > 0)
        {
            // Queues the enemy's audio for the score that was just generated.
            battleData.enemys.Last().GetComponent<AnimalController>().ReserveAudio(battleData.score);
        }


    }



    //============================
    // Beat Controll
    //============================

    private void PlayEnemyBeat(int beat)
    {

        // beat is the offset within the turn, relative to beatIndexOfFirstBeat and wrapped by the
        // subscription. i is the absolute beat where the player must answer, one score length
        // later. If BeatOfBGMLength were 64, with a first beat of 48 and a length of 16, beat 3
        // gives 67 and wraps to 3.
        int i = beat + battleData.beatIndexOfFirstBeat + battleData.score.Length;
        if (i >= GameManager.BeatOfBGMLength) { i -= GameManager.BeatOfBGMLength; }


        // 敵の音出す
        if (battleData.battleState.Value == BattleState.EnemyPlaying && beat < battleData.score.Length && battleData.score[beat] > 0 && battleData.enemys.Count > 0)
        {
            battleData.enemys.Last().GetComponent<AnimalController>().PlayAction(battleData.score[beat]);
            markerController.ShowMarker(battleData.score[beat], battleData.playerPosZOfFirstBeat, beat, battleData.score.Length, i);
            // A score value of 5, or a beat whose slot i already holds an enemy beat, is
            // registered as a coin instead of a hit.
            if (battleData.score[beat] != 5 && !beatChecker.enemyBeats.ContainsKey(i))
            {
                beatChecker.enemyBeats.Add(i, battleData.score[beat]);
            }
            else
            {
                beatChecker.coinBeats.Add(i);
                battleData.enemys.Last().GetComponent<AnimalController>().Coin();
            }

            TapticManager.Selection();

            // コインと普通が被った時の対処
            if (beatChecker.coinBeats.Contains(i) && battleData.score[beat] != 5)
            {
                // When a normal beat lands where a coin was already waiting, the normal beat wins:
                // the coin is dropped and its icon lifted.
                markerController.LiftIcon(i);
                beatChecker.coinBeats.Remove(i);
            }
        }
        else if (battleData.battleState.Value == BattleState.PlayerPlaying || battleData.battleState.Value == BattleState.PlayerPlayed || battleData.battleState.Value == BattleState.Prepared)
        {
            // In the player and prepared phases, each even offset has a coinRate chance of
            // spawning a coin at i, outside the tutorial. coinRate is updated from remote
            // settings.
            if (beat % 2 == 0 && Random.value <= battleData.coinRate && !battleData.isTutorial)
            {
                beatChecker.coinBeats.Add(i);
                markerController.ShowMarker(5, battleData.playerPosZOfFirstBeat, beat, battleData.score.Length, i);
                if(battleData.enemys.Count() > 0)
                {
                    battleData.enemys.Last().GetComponent<AnimalController>().Coin();
                }

            }



        }

    }


    void BossAttacked()
    {    
        // beatC is how many full passes of the score the boss needs, clamped to 1..4. For turnNum
        // 7 and 5 points: 1 - 6/7 + 2 - 0.2 ≈ 1.94.
        float beatC = (float)battleData.turnNum / BossTime - (float)(battleData.pointCounter.Value+1) / BossTime + 2f - (float)battleData.turnNum / (5 * BossTime);



        if(beatC < 1f)
        {
            beatC = 1f;
        }

        if(beatC > 4f)
        {
            beatC = 4f;
        }

       

        float counter = 0;

        for(int i=0; i<battleData.score.Length; ++i)
        {
            if(battleData.score[i] > 0)
            {
                counter++;
            }
        }
        // Each hit removes 1/(counter × beatC) of the HP, where counter counts every non-zero
        // score entry. With 8 entries and beatC 1.94, a hit takes about 0.064, roughly 16 hits in
        // total.
        battleData.bossHP -= 1f / (counter * beatC);

        screenController.ChangeBossHP(battleData.bossHP);

        // Resolves only after every enemy beat of this pass has been answered.
        if (beatChecker.enemyBeats.Count() == 0)
        {
            if(battleData.bossHP <= 0)
            {
                screenController.HideBossHP();
                cameraController.SuccessShareView(battleData.enemys.Last(), true);
                cameraController.ShowPaperParticleFX();
                challengeManager.bossGetObserver.OnNext(battleData.enemyId);
                battleData.battleState.Value = BattleState.BossCleared;
                delayClear = DelayClear();
                StartCoroutine(delayClear);

                if(beatC <= 1.001)
                {
                    // A beatC at its floor of 1 (1.001 allows for float error) reports the fastest
                    // boss time.
                    challengeManager.getBossTimeObserver.OnNext(1);
                }


            }
            else
            {
                // If the boss survives, the same boss turn is replayed. turnNum is wound back
                // once, or twice if still in EnemyPlaying, so ChangeTurn's increment lands on the
                // same boss turn again.
                cameraController.EnemyTurn(battleData.enemys.Last().transform.position, player.transform.position, battleDifficulty.GetBattleLength(battleData.turnNum-1), battleData.turnNum - 1, true);


                if (battleData.battleState.Value == BattleState.EnemyPlaying)
                {
                    battleData.turnNum--;
                }

                battleData.turnNum--;
                battleData.ufoClearCounter++;

                // Two clears since the last failure send the UFO back to idle. Failed resets this
                // counter to 0.
                if(battleData.ufoClearCounter == 2)
                {
                    obstacleController.UFOIdle();
                    challengeManager.driveUFOObserver.OnNext(Unit.Default);
                }

                battleData.nextDifficulty = 0;
                PrepareBattle();
                markerController.DestroyMarkers(0);
            }
        }

    }


    //==============================
    //Success Control Flow
    //==============================
    private IEnumerator delayClear;


    /// <summary>
    /// Boss-clear celebration that calls Clear after 2 s. It is kept in delayClear so pause and
    /// reset can cancel it.
    /// </summary>
    private IEnumerator DelayClear()
    {
        screenController.HidePauseButton();

        memberControler.ShowPaperShower(battleData.enemys.Last().transform.position);
        battleData.enemys.Last().GetComponent<AnimalController>().BecomeSmall();

        audioManager.PlayCheers();
        yield return new WaitForSeconds(2f);
        Clear();              
    }

    private void Clear()
    {
      
        if (!battleData.isTutorial)
        {
            screenController.ShowPauseButton();
        }

        audioManager.PlayClap();
       
        battleData.battleState.Value = BattleState.PlayerPlayed;


        if (!battleData.isTutorial)
        {
            battleData.pointCounter.Value++;
            challengeManager.pointGetObserver.OnNext(battleData.pointCounter.Value);
            challengeManager.memberGetObserver.OnNext(battleData.enemyId);
        }

        hudController.SetActiveNewIcon(false, player);


        // Next difficulty is 3 after an enemy cleared with only top rates and 1 otherwise.
        // isOnlyAwesome is reset for the next enemy.
        battleData.nextDifficulty = battleData.isOnlyAwesome ? 3 : 1;
        battleData.isOnlyAwesome = true;

        battleData.enemys.Last().GetComponent<AnimalController>().DestroyAudioReserved();

        if (battleData.battleState.Value == BattleState.EnemyPlaying)
        {
            battleData.turnNum--;
        }

        if (battleData.isTutorial)
        {
            tutorialManager.Clear();
            AddEnemyToMember(true);

        }
        else
        {
            battleData.ufoClearCounter++;

            if (battleData.ufoClearCounter == 2)
            {
                obstacleController.UFOIdle();
                challengeManager.driveUFOObserver.OnNext(Unit.Default);
            }

            // The first time an enemy is beaten, the member popup opens and the state becomes
            // ShowingPopup. tapSuccessContinueButton then continues the run. Repeat wins go
            // straight to AddEnemyToMember.
            if (SaveData.GetClass<ListItemData>(battleData.enemyId, new ListItemData()).ownedNum < 1)
            {


                //　新規キャラをゲット
                AnalyticsEvent.AchievementUnlocked("Get " + battleData.enemyId);
                GetIsTemporaryAndUpdateData();
                popupController.ShowSnackbarGetMember(battleData.enemyId);

                popupController.ShowTakePicture(battleData.enemyId);
                cameraController.ShowPaperParticleFX();

                if (!battleData.isBoss)
                {
                    cameraController.SuccessShareView(battleData.enemys.Last(), true);
                }



                battleData.battleState.Value = BattleState.ShowingPopup;
            }
            else
            {
                //　レアリティを上げる
                AddEnemyToMember(GetIsTemporaryAndUpdateData());

            }
        }

        markerController.DestroyMarkers(0f);
    }


    //==============================
    //Failed Control Flow
    //==============================

    private void UFOComing()
    {
        // The UFO ending enters GameOver, clears pending enemy beats and removes the enemy.
        SetPause(false);

        battleData.battleState.Value = BattleState.GameOver;
        beatChecker.enemyBeats.Clear();

        if (battleData.battleState.Value == BattleState.EnemyPlaying)
        {
            battleData.turnNum--;
        }

        DestroyEnemy();

        // Takes the short path with no game-over screen, where the game ends on its own after 1.5
        // s. This happens when the player has already retried, or with about a 40% chance each
        // when the score is below 60% of topScore or below 7 points. Otherwise the full game-over
        // screen is shown.
        if (battleData.isRetryGame ||  (battleData.pointCounter.Value < battleData.topScore * 0.6f && UnityEngine.Random.value > 0.6f) || (battleData.pointCounter.Value < 7 && UnityEngine.Random.value > 0.6f))
        {
            SetGameOver(true, true);
            StartCoroutine(HideGameOverWhenRetry());
        }
        else
        {
            SetGameOver(true);
        }
    }
    


    /// <summary>
    /// Ends the turn as lost. Markers linger for 4 × TimePer16Beat when the saved difficulty is 0.
    /// Enemy beats are cleared and the clear streak reset. After 1.2 s for a wrong beat or 0.2 s
    /// for an ignored one, LateShowEnemy replaces the enemy.
    /// </summary>
    private void Failed(bool isWrongBeat )
    {

        if(SaveData.GetInt("difficulty", 1) == 0)
        {
            markerController.DestroyMarkers(GameManager.TimePer16Beat * 4); 
        }else
        {
            markerController.DestroyMarkers(0f);
        }
        

        if (battleData.isBoss)
        {
            screenController.HideBossHP();
        }

        if (battleData.battleState.Value == BattleState.EnemyPlaying)
        {
            battleData.turnNum--;
        }
        

        beatChecker.enemyBeats.Clear();

        battleData.battleState.Value = BattleState.PlayerPlayed;


        //next enemy set
        battleData.ufoClearCounter = 0;
        battleData.isGameOvered = false;

        float delayTime = isWrongBeat ? 1.2f : 0.2f;

        delayShowEnemy = LateShowEnemy(delayTime);

        StartCoroutine(delayShowEnemy);
    }

    /// <summary>
    /// Bad-hit feedback 0.7 s after the miss. Outside the tutorial, the UFO comes over the player
    /// if it has already reached them, and otherwise approaches from behind.
    /// </summary>
    private IEnumerator LateFail()
    {
        yield return new WaitForSeconds(0.7f);
        playersManager.PlayBad();
        cameraController.Shake();
        challengeManager.moleBeatObserver.OnNext(Unit.Default);
        AndroidVibration.Vibrate(100);

        if (!battleData.isTutorial)
        {
            if (obstacleController.IsUFOReachPlayer.Value && battleData.battleState.Value != BattleState.ShowingPopup)
            {
                obstacleController.UFOComeOver();
            }
            else
            {
                obstacleController.UFOComingBehind();
            }
        }
    }


    private IEnumerator delayShowEnemy;

    /// <summary>
    /// isFailedAction stays true while the respawn is pending, so ResumePause does not also prepare
    /// a turn. After the delay and 8 more × TimePer16Beat, a new enemy appears unless the game
    /// ended in the meantime. In the tutorial the flag is not cleared here.
    /// </summary>
    private IEnumerator LateShowEnemy(float delayTime)
    {
        
        battleData.isFailedAction = true;
        cameraController.EnemyTurn(battleData.enemys.Last().transform.position, player.transform.position, battleDifficulty.GetBattleLength(battleData.turnNum - 1), battleData.turnNum, battleData.isBoss);
        
        yield return new WaitForSeconds(delayTime);
        

        if (battleData.isTutorial)
        {
            tutorialManager.Fail();
            DestroyEnemy();
            yield return new WaitForSeconds(GameManager.TimePer16Beat * 8);

            if (!battleData.isGameOvered)
            {
                
                ShowEnemy();
            }

        }
        else
        {
            DestroyEnemy();
           
            yield return new WaitForSeconds(GameManager.TimePer16Beat * 8);
            if (!battleData.isGameOvered)
            {
                ShowEnemy();
            }
            battleData.isFailedAction = false;
        }
    }


    //=============================
    // 各種機能
    //=============================

    private void SetGameOver(bool isActive, bool isRetry = false)
    {
        // true freezes the scene for game over and logs analytics under gameOverRetryed or
        // gameOver. false hides the screen, restores walking and animation, and restarts the beat
        // counter at -4.
        if (isActive)
        {
            battleData.battleState.Value = BattleState.GameOver;

            if (!isRetry)
            {
                screenController.ShowGameOver();
            }
            else
            {
                screenController.HidePauseButton();
            }


            playersManager.PlayFail();
            cameraController.GameOverMode();
            cameraController.SetSpotlight(true);
            memberControler.SetActiveAnimation(false);
            markerController.DestroyCoinMarkers();
            loopAnimationController.StopAnimation();
            GetComponent<AudioManager>().SetGameOver();
            battleData.isGameOvered = true;

            var param = new Dictionary<string, object>();
            param.Add("score", battleData.pointCounter.Value);
            param.Add("difficluty", SaveData.GetInt("difficulty", 0));

            if (isRetry)
            {
                AnalyticsEvent.GameOver("gameOverRetryed", param);
            }
            else
            {
                AnalyticsEvent.GameOver("gameOver", param);
            }

        }
        else
        {
            screenController.HideGameOver();

            playersManager.PlayWalk();
            cameraController.SetSpotlight(false);
            memberControler.SetActiveAnimation(true);
            loopAnimationController.StartAnimation();
            gameManager.ResetCounter(-4); // 念の為

        }
    }

    /// <summary>
    /// After a bonus, the upcoming enemy belongs to the next turn, so length and camera use turnNum
    /// + 1.
    /// </summary>
    private void CameraFromPause(bool isFromBonus = false)
    {
        int turnOffset = isFromBonus ? 1 : 0;
        int beatLength = battleDifficulty.GetBattleLength(battleData.turnNum + turnOffset);
        if (battleData.enemys.Last() != null)
        {
            cameraController.EnemyTurn(battleData.enemys.Last().transform.position, player.transform.position, beatLength, battleData.turnNum + turnOffset, battleData.isBoss);
        }
    }


    /// <summary>
    /// Pausing during an active half with turnNum not 0 winds turnNum back and sets
    /// dontChangeScore, so resuming replays that turn. The inner if has no braces and belongs to
    /// the turnNum check. Pausing also remembers a bonus phase, clears beats and markers, stops
    /// pending start and clear timers, and saves.
    /// </summary>
    public void SetPause(bool isActive)
    {
        cameraController.isCameraMode = isActive;


        if (isActive)
        {
            // Battle状態を戻して　再開時に行えるようにする
            if (battleData.turnNum != 0)

                if (battleData.battleState.Value == BattleState.EnemyPlaying || battleData.battleState.Value == BattleState.PlayerPlaying)
                {
                    battleData.dontChangeScore = true;
                    battleData.turnNum--;
                }

            if (battleData.battleState.Value == BattleState.Bonus)
            {
                battleData.isFromBonus = true;
            }
            else
            {
                battleData.isFromBonus = false;
            }

            battleData.battleState.Value = BattleState.Pause;
            battleData.enemys.Last().GetComponent<AnimalController>().DestroyAudioReserved();
            battleData.isFirstBattle = false;
            beatChecker.enemyBeats.Clear();
            beatChecker.coinBeats.Clear();

            screenController.ShowPause();

            if (battleData.isBoss)
            {
                screenController.HideBossHP();
            }

            markerController.DestroyCoinMarkers();
            markerController.DestroyMarkers(0f);

            if (delayStart != null)
            {
                StopCoroutine(delayStart);
            }

            if (delayClear != null)
            {
                StopCoroutine(delayClear);
            }

            delayStart = null;
            delayClear = null;


            cameraController.IdleMode();

            AnalyticsEvent.Custom("TapPause");

            SaveData.Save();
        }
        else
        {
            screenController.HidePause();

            if (battleData.isBoss)
            {
                screenController.ShowBossHP();
            }

        }
    }

    /// <summary>
    /// Short game-over path: after 1.5 s the scene is restored and the game ends without the
    /// game-over screen.
    /// </summary>
    IEnumerator HideGameOverWhenRetry()
    {
        yield return new WaitForSeconds(1.5f);
        SetGameOver(false);
        EndGame();
    }



    /// <summary>
    /// When every challenge is cleared, the challenge completion flow replaces the result screen.
    /// </summary>
    void EndGame()
    {
        screenController.SetActiveBattleUI(false, 0);

        if (challengeManager.CheckAllCleared())
        {
            challengeManager.ClearAll();
        }
        else
        {
            StartCoroutine(ShowResult());
        }

    }


    /// <summary>
    /// Going home from pause also hands off to challenge completion when every challenge is
    /// cleared.
    /// </summary>
    private void TapHomeButton()
    {
        if (challengeManager.CheckAllCleared())
        {
            SetPause(false);
            screenController.SetActiveBattleUI(false, 0);
            challengeManager.ClearAll();
        }
        else
        {
            
            BackToHomeViaPause();
        }
    }

    void BackToHomeViaPause()
    {
        SetPause(false);
        battleData.battleState.Value = BattleState.None;
        EndBattleMode();
        memberControler.Breakup(true);
        gameManager.ChangeState(GameState.Idle, 0.1f);

        screenController.ShowScreenUI();
    }

    /// <summary>
    /// Scores the unfinished bar for tricks, then switches to the result camera (the tall layout
    /// flag is a screen height above 500). After 0.5 s it sends analytics, shows the totals, saves
    /// and resets.
    /// </summary>
    IEnumerator ShowResult()
    {
        battleData.battleState.Value = BattleState.Result;

        trickController.CheckTrick(battleData.playerBeat, battleData);

        cameraController.ResultMode(screenController.GetComponent<RectTransform>().rect.height > 500, true);

        yield return new WaitForSeconds(0.5f);

        // analytics
        var param = new Dictionary<string, object>();
        param.Add("score", battleData.pointCounter.Value);
        param.Add("difficluty", SaveData.GetInt("difficulty", 0));

        AnalyticsEvent.Custom("Result", param);
        

        screenController.ShowResult(battleData.pointCounter.Value, battleData.eachRate, battleData.coinCounter.Value, battleData.trickPoint);

        SaveData.Save();

        Reset();

    }

    public void EndBattleMode()
    {
        battleData.battleState.Value = BattleState.None;
        memberControler.Breakup(true);
        Reset();

    }


    /// <summary>
    /// DestroyEnemy runs before battleData.Reset while the enemy list is still filled. All three
    /// stored coroutines are stopped and cleared so none can fire after the battle ends.
    /// </summary>
    void Reset()
    {
        DestroyEnemy();
        battleData.Reset();

        screenController.SetActiveBattleUI(false, 0);
        markerController.DestroyMarkers(0f);
        markerController.DestroyCoinMarkers();
        hudController.SetActiveNewIcon(false, player);
        beatChecker.coinBeats.Clear();
        beatChecker.enemyBeats.Clear();
        popupController.HideTakePicture();

        screenController.HideBossHP();
        screenController.HideChallengeUI();
        obstacleController.UFOGoAway();

        loopAnimationController.ClearItemLength();
        loopAnimationController.HideAnimation();

        audioManager.SetFirstVol();

        if (delayStart != null)
        {
            StopCoroutine(delayStart);
        }

        if (delayShowEnemy != null)
        {
            StopCoroutine(delayShowEnemy);
        }

        if (delayClear != null)
        {
            StopCoroutine(delayClear);
        }

        delayStart = null;
        delayShowEnemy = null;
        delayClear = null;
    }

    private void DestroyEnemy()
    {
        for(int i=0; i<battleData.enemys.Count(); ++i)
        {
            memberControler.DestroyEnemy(battleData.enemys.Last());
        }
    }

    /// <summary>
    /// Resumes after the rewarded ad. isRetryGame sends any later UFO ending down the short
    /// game-over path.
    /// </summary>
    private IEnumerator LateRetry()
    {
        SetGameOver(false);
        obstacleController.UFOIdle();
        yield return new WaitForSeconds(0.5f);
        battleData.isRetryGame = true;
        ShowEnemy();
    }



    /// <summary>
    /// Counts one more encounter with this enemy. Below exThreshold the result is temporary (true).
    /// On reaching it, exNum restarts, a new threshold is computed from the owned count before it
    /// is raised, ownedNum and showedNum grow, and false is returned. The data is saved back either
    /// way.
    /// </summary>
    private bool GetIsTemporaryAndUpdateData()
    {
        ListItemData itemData = SaveData.GetClass<ListItemData>(battleData.enemyId, new ListItemData());
        itemData.exNum++;

        bool isTemporary = true;

        if (itemData.exNum < itemData.exThreshold)
        {
            isTemporary = true;
        }
        else
        {
            isTemporary = false;
            itemData.exNum = 0;
            itemData.exThreshold = CalcExThreshold(itemData.ownedNum);
            itemData.ownedNum++;
            itemData.showedNum++;
        }

        SaveData.SetClass<ListItemData>(battleData.enemyId, itemData);

        return isTemporary;

    }

    /// <summary>
    /// A boss joins the group and starts the bonus phase. Any other enemy is followed by the next
    /// spawn.
    /// </summary>
    private void AddEnemyToMember(bool isTemporary = false)
    {
        memberControler.AddEnemyToMember(battleData.enemys.Last(), true);

        if (battleData.isBoss)
        {
            memberControler.SetAllVolume();
            StartCoroutine(BonusTime());
        }
        else
        {
            ShowEnemy();
        }
    }


    /// <summary>
    /// Threshold is 20 + 2 × owned² + the total owned across all members. For owned 2 and a total
    /// of 10: 20 + 8 + 10 = 38.
    /// </summary>
    private int CalcExThreshold(int ownedNum)
    {
        string[] idList = Camera.main.GetComponent<ResourceManager>().GetIdMembers();
        int totalNum = 0;

        for (int i = 0; i < idList.Length; ++i)
        {
            totalNum += SaveData.GetClass<ListItemData>(idList[i], new ListItemData()).ownedNum;
        }
        return 20 + 2 * ownedNum * ownedNum + totalNum;
    }


    //=========================
    // GetterSetter
    //=========================
    public bool GetIsPauseEnable()
    {
        // Pause is blocked on the result, game-over, popup and boss-cleared screens.
        bool isEnable = true;

        if (battleData.battleState.Value == BattleState.Result || battleData.battleState.Value == BattleState.GameOver || battleData.battleState.Value == BattleState.ShowingPopup || battleData.battleState.Value == BattleState.BossCleared)
        {
            isEnable = false;
        }

        return isEnable;
    }


    /// <summary>
    /// Lays 32 coin beats on a bar boundary. At bar positions 1–11 it starts at the next bar. At 0
    /// or 12–15 it skips one more, so there are at least 5 beats of lead: counter 37 (position 5)
    /// starts at 48, and counter 45 (position 13) starts at 64. The window ends 8 beats after the
    /// last coin, wrapped once. One marker is created per frame.
    /// </summary>
    private IEnumerator BonusTime()
    {
        int bonusLength = 32;

        battleData.battleState.Value = BattleState.Bonus;

        int firstBeat = gameManager.BeatCounter.Value;
        float firstPosZ;


        if (0 < gameManager.BeatCounter.Value % 16 && gameManager.BeatCounter.Value % 16 < 12)
        {
            firstBeat += 16 - gameManager.BeatCounter.Value % 16;
            firstPosZ = battleData.playerPosZOfEvery16 + 16f * GameManager.TimePer16Beat * GameManager.WalkSpeed.Value;
        }
        else
        {
            firstBeat += 32 - gameManager.BeatCounter.Value % 16;
            firstPosZ = battleData.playerPosZOfEvery16 + 32f * GameManager.TimePer16Beat * GameManager.WalkSpeed.Value;
        }
        battleData.bonusIndexFirst = firstBeat % GameManager.BeatOfBGMLength;
        int usualLastIndex = firstBeat + bonusLength + 8;
        battleData.bonusIndexLast = usualLastIndex < GameManager.BeatOfBGMLength ? usualLastIndex : usualLastIndex - GameManager.BeatOfBGMLength;

        cameraController.BonusCamera(bonusLength, battleData.bossCounter);
        battleData.bossCounter++;


        for (int i = 0; i < bonusLength; ++i)
        {
            int checkBeat = firstBeat + i < GameManager.BeatOfBGMLength ? firstBeat + i : firstBeat + i - GameManager.BeatOfBGMLength;

            if (!beatChecker.coinBeats.Contains(checkBeat))
            {
                beatChecker.coinBeats.Add(checkBeat);
            }

            markerController.ShowMarker(5, firstPosZ, i, 0, checkBeat);

            yield return null;
        }


    }

    /// <summary>
    /// Updates the coin spawn chance from remote settings, using 0.2 when the key is absent.
    /// </summary>
    private void HandleRemoteUpdate()
    {
        Debug.Log("handle Remote Update: " + RemoteSettings.GetFloat("coinRate", 0.2f));
        battleData.coinRate = RemoteSettings.GetFloat("coinRate", 0.2f);
    }



    private void EndBonus()
    {
        memberControler.ResetRotation();
        ShowEnemy();
    }


    /// <summary>
    /// Resumes from StandBy. After a bonus the next enemy is spawned. Otherwise the turn is
    /// prepared unless a failed-turn respawn is already pending. Landscape screens flash the battle
    /// UI.
    /// </summary>
    private void ResumePause()
    {
        AnalyticsEvent.Custom("ResumeFromPause");

        battleData.battleState.Value = BattleState.StandBy;
        CameraFromPause(battleData.isFromBonus);


        if (battleData.isFromBonus)
        {
            ShowEnemy();
        }
        else
        {
            if (!battleData.isFailedAction)
            {
                PrepareBattle();
            }
        }


        //flash背景
        if (Screen.width > Screen.height)
        {
            screenController.SetActiveBattleUI(true, 1);
        }

        SetPause(false);

    }

    void ResultToHome()
    {
        battleData.battleState.Value = BattleState.None;
        memberControler.Breakup(true);
        Reset();
        gameManager.ChangeState(GameState.Idle, 0.5f);
        screenController.ShowScreenUI();
    }

    public int GetTurnNum()
    {
        return battleData.turnNum;
    }

    /// <summary>
    /// Uses turnNum - 1 because turnNum is already advanced during a playing turn.
    /// </summary>
    public bool GetIsBlind()
    {
        return battleData.IsBlindTurn(battleData.turnNum - 1);
    }

    public bool GetIsOppositCamera()
    {
        return battleData.turnNum == cameraController.backSideTurn;
    }

    /// <summary>
    /// The bonus phase after a boss does not count as the boss fight.
    /// </summary>
    public bool GetIsBossBattle()
    {
        return battleData.isBoss && (battleData.battleState.Value != BattleState.Bonus);
    }

    public bool GetIsPlayerTurn()
    {
        return battleData.battleState.Value == BattleState.PlayerPlaying;
    }

}
