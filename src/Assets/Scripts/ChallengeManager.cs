/*
 * Tracks three challenges for the player's current level, decides from gameplay events when each
 * one is met, and saves that progress. Other components feed the public UniRx subjects with
 * OnNext, and Start routes each subject to a handler such as GetPoint, GetCoin, GetTrickName,
 * GetMember or GetBoss. Each handler tests the current level, the slot's flag and some per-run
 * counters. When a test passes, it calls screenController.ClearChallenge and writes the three
 * flags to SaveData. SetStrings fills a table of localized labels with one row per level and one
 * column per slot, and the Show methods and ClearAll read rows from it by level.
 * ShowAndHideChallenges also resets the per-run counters, while ClearAll advances the level and
 * sets the three flags back to false.
 */
using Trick = AdlibChecker.Trick;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

/// <summary>
/// Runs as a component next to ResourceManager, which Start fetches with GetComponent, and needs a
/// main camera that carries BattleManager and GameManager. Slot 0, 1 and 2 of a level map to
/// clearedTasks[0], [1] and [2] and to columns 0, 1 and 2 of taskLabels.
/// </summary>
public class ChallengeManager : MonoBehaviour {
    /// <summary>
    /// Taken from the main camera in Start. GetPoint and GetTrickName read blind, opposite-camera
    /// and boss-battle state from it, and the level 0 point check treats a missing component as not
    /// met.
    /// </summary>
    BattleManager battleManager;

    // stores challenge, screenController, loop animation controller, trick controller
    public ScreenController screenController;
    public LoopAnimationController loopAnimationController;
    public TrickController trickController;

    // challenge strings
    public string stringGetMember, stringGetPoint, stringMeetAnimation,
        stringTutorial, stringGetCoin, stringGetACoin, stringAnd, stringMoleBeat, stringIgnore, stringUFO, stringGetTrickPoint,
        stringGetAwesome, stringGetTrickPointWithAwesome, stringShowATrick,
        stringClearBoss, stringGetBonusCoins, stringClearBlind,
        stringGetPointWithAwesome, stringShowTheTrickToAnime,
        stringGetTrickPointInPoint, stringGetCoinInPoint, stringClearWithOppositCamera,
        stringGetKindsOfAnimals, stringMakeTheTrick, stringClearBossAfterPass, stringMakeTricksInBoss,
        stringGetTheAnimalFrontOfTheAnime, stringGetTheAnimalAsABoss, stringGetABossInATurn,
        stringGetCoinsWithTheTrick,
        stringGetAnimalsFrontOfTheAnime, stringGetTheTrickFrontOfTheAnime, stringGetCoinsFrontOfTheAnime,
        stringMakeKindsOfTrick, stringGetKindsOfAnimalsFrontOfTheAnime, stringMakeTheTricks, stringGetAnimalWithTrick, stringMakeTheTrickAfterTheTrick;

    // 게이머의 도전 과제 목록
    private string[,] taskLabels = new string[31, 3];
    /// <summary>
    /// Holds the three completion flags for the current level only, indexed like the columns of
    /// taskLabels. taskLabels has rows 0 to 30, one per level, and row 30 holds the closing labels.
    /// The flags load from save data in Start with three false entries as the default. They are
    /// written back after every change and set to false by ClearAll when the level advances.
    /// </summary>
    private List<bool> clearedTasks;

    // cityEnemyIDs는 resourceManager에서 가져옴
    private string[] cityEnemyIDs, kitchenEnemyIDs, parkEnemyIDs,
        cityEnemyName, kitchenEnemyName, parkEnemyName;
    /// <summary>
    /// Loop animation names for each stage, copied from LoopAnimationController. SetStrings uses
    /// entries 0 to 4 of each, which match the animation indexes the handlers compare with
    /// showedAnimation[1].
    /// </summary>
    private string[] cityLoopAnimeName, kitchenLoopAnimeName, parkLoopAnimeName;
    /// <summary>
    /// Localization keys for the stage names, used as the parenthesised suffix of labels. The
    /// labels pair entries 0, 1 and 2 with the city, kitchen and park lists. The handlers test
    /// showedAnimation[0] for 0, 1 and 2 in the same pairing.
    /// </summary>
    private string[] stageNames;
    /// <summary>
    /// The current player level. It selects the label row and decides which checks in each handler
    /// can fire. Every check compares it with a fixed number, so an event that has no check for the
    /// current level changes only counters.
    /// </summary>
    private int level;

    /// <summary>
    /// Created in Start from the saved level. Setting its Value updates level and the saved
    /// playerLevel. A value of 30 also writes a fresh three-false flag list to save data.
    /// </summary>
    public ReactiveProperty<int> reactiveLevel;

    // 도전과제를 위한 옵저버들
    public Subject<int> pointGetObserver = new Subject<int>();
    public Subject<string> memberGetObserver = new Subject<string>();
    public Subject<string> bossGetObserver = new Subject<string>();
    public Subject<string> gameEndObserver = new Subject<string>();
    public Subject<int> coinGetObserver = new Subject<int>();
    public Subject<int> trickPointGetObserver = new Subject<int>();
    public Subject<int> rateGetObserver = new Subject<int>();
    public Subject<int> totalPointGetObserver = new Subject<int>();
    public Subject<int> loopAnimShownObserver = new Subject<int>();
    public Subject<Unit> moleBeatObserver = new Subject<Unit>();
    public Subject<Trick> trickNameObserver = new Subject<Trick>();
    public Subject<int> trickPointObserver = new Subject<int>();
    public Subject<Unit> ignoreBeatObserver = new Subject<Unit>();
    public Subject<Unit> driveUFOObserver = new Subject<Unit>();
    public Subject<Unit> bonusCoinObserver = new Subject<Unit>();
    /// <summary>
    /// Only a payload of exactly 1 matters, and only for the level 20 slot 1 check in Start.
    /// </summary>
    public Subject<int> getBossTimeObserver = new Subject<int>();
    /// <summary>
    /// Fired once the tutorial ends. Start uses it to mark slot 2 of level 0.
    /// </summary>
    public Subject<Unit> tutorialFinished = new Subject<Unit>();

    // 게이머의 도전과제 달성 기록
    int awesomeCounter, awesomeOnlyCounter; // awesomeCounter는 게임 동안의 통산 전체 어썸 판정 횟수임
    /// <summary>
    /// Set by any rating other than 3, and cleared only by Reset or by MeetAnimation at level 23.
    /// Level 5 slot 0 needs it still false when the trick points reach 30.
    /// </summary>
    bool beatWithoutAwesome;
    /// <summary>
    /// Members seen once, twice and three times. GetMember moves an id into the next list on each
    /// repeat catch, so level 13 needs five ids in the second list and level 29 needs ten ids in
    /// the third. Level 23 reuses gottenEnemys1 as a set of distinct members caught during one
    /// animation.
    /// </summary>
    List<string> gottenEnemys1 = new List<string>(), gottenEnemys2 = new List<string>(), gottenEnemys3 = new List<string>();
    /// <summary>
    /// Per-run counters, all zeroed by Reset. gottenPoint is the last value from pointGetObserver
    /// and gottenBossPoint counts bosses. gottenBonusCoin counts bonus coins since the last boss,
    /// and ignoreNum counts ignored beats. gottenTrickNum counts tricks made in boss battles,
    /// gottenTrickBeatIndex holds the beat of the latest NiceBase, and gottenCoin counts coin
    /// events during the level 25 animation.
    /// </summary>
    int gottenPoint, gottenBossPoint, gottenBonusCoin, ignoreNum, gottenTrickNum, gottenTrickBeatIndex, gottenCoin;
    /// <summary>
    /// An empty string means nothing is recorded. Levels 1 to 3 store the first of the two wanted
    /// members here. Level 28 stores the latest member caught during the park animation, so a later
    /// Break can be matched against it.
    /// </summary>
    string gottenEnemy = string.Empty;
    /// <summary>
    /// Distinct tricks seen for levels 16, 27 and 29. At level 28 it instead collects Break
    /// entries, which GetMember empties whenever a catch fails its check.
    /// </summary>
    List<Trick> gottenTrick = new List<Trick>();
    /// <summary>
    /// Beat numbers at which coins arrived at level 22, kept in arrival order. The entry three from
    /// the end is the beat of the third most recent coin.
    /// </summary>
    List<int> gottenCoinIndex = new List<int>();
    /// <summary>
    /// Null until MeetAnimation first runs, then holds the stage index read from save data and the
    /// highest loop animation index seen. Every check that reads it tests for null first.
    /// </summary>
    int[] showedAnimation; // 0: stageIndex 1: loopAnimation index
    int keepGottenPoint;


    // Start is called before the first frame update

    private void Start () {
        // Dependencies are looked up first because SetStrings and the handlers read them.
        // ResourceManager must sit on the same GameObject as this component.
        battleManager = Camera.main.GetComponent<BattleManager>();
        clearedTasks = SaveData.GetList ("clearedTasks", new List<bool> {false, false, false});
        var resourceManager = GetComponent<ResourceManager>();
        cityEnemyIDs = resourceManager.GetIdEnemysCity();
        kitchenEnemyIDs = resourceManager.GetIdEnemysKitchen();
        parkEnemyIDs = resourceManager.GetIdEnemysPark();
        stageNames = resourceManager.GetNameStage();
        var name = resourceManager.GetNameMemberDictionary();
        // The name arrays are built by one loop over the city count, which indexes the kitchen and
        // park id arrays with the same i. Those two arrays must therefore be at least as long as
        // the city array.
        cityEnemyName = new string[cityEnemyIDs.Length];
        kitchenEnemyName = new string[kitchenEnemyIDs.Length];
        parkEnemyName = new string[parkEnemyIDs.Length];
        for (int i = 0; i < cityEnemyIDs.Length; i++) {
            cityEnemyName[i] = name[cityEnemyIDs[i]];
            kitchenEnemyName[i] = name[kitchenEnemyIDs[i]];
            parkEnemyName[i] = name[parkEnemyIDs[i]];
        }
        cityLoopAnimeName = loopAnimationController.animationNameCity;
        kitchenLoopAnimeName = loopAnimationController.animationNameKitchen;
        parkLoopAnimeName = loopAnimationController.animationNamePark;

        // Must run after the name arrays and loop animation names are filled, because the labels
        // are built from them. The labels are built only here, so they use the language that is
        // saved at this moment.
        SetStrings();

        // Each subject is routed to its handler. The handlers read level at event time, so a level
        // change affects the next event without resubscribing.
        pointGetObserver.Subscribe (n => GetPoint (n));
        memberGetObserver.Subscribe (n => GetMember (n));
        bossGetObserver.Subscribe (n => GetBoss (n));
        loopAnimShownObserver.Subscribe (n => MeetAnimation (n));
        coinGetObserver.Subscribe (n => GetCoin (n));
        trickNameObserver.Subscribe (n => GetTrickName (n));
        trickPointObserver.Subscribe (n => GetTrickPoint (n));
        // The mole beat, ignored beat and UFO events each finish slot 1 of levels 1, 2 and 3
        // respectively, on the first event at that level. ignoreNum is counted on every ignored
        // beat at any level, so GetBoss can test it at level 15.
        moleBeatObserver.Subscribe (_ => {
            if (level == 1 && !clearedTasks[1]) {
                screenController.ClearChallenge (taskLabels[level, 1]);
                clearedTasks[1] = true;
                SaveData.SetList ("clearedTasks", clearedTasks);
            }
        });
        ignoreBeatObserver.Subscribe (_ => {
            ignoreNum++;
            if (level == 2 && !clearedTasks[1]) {
                screenController.ClearChallenge (taskLabels[level, 1]);
                clearedTasks[1] = true;
                SaveData.SetList ("clearedTasks", clearedTasks);
            }
        });
        driveUFOObserver.Subscribe (_ => {
            if (level == 3 && !clearedTasks[1]) {
                screenController.ClearChallenge (taskLabels[level, 1]);
                clearedTasks[1] = true;
                SaveData.SetList ("clearedTasks", clearedTasks);
            }
        });
        // A rating of 3 counts as awesome and raises the run total. Any other rating marks the run
        // as not all-awesome and zeroes awesomeOnlyCounter. GetPoint raises that counter on each
        // point event, so it counts point events since the last non-awesome rating. For example, a
        // rating of 2 followed by six point events leaves it at 6, which meets the level 9 check
        // (> 5).
        rateGetObserver.Subscribe (n => {
            // awesome counter
            if (n == 3) { awesomeCounter++; }
            if (n != 3) { beatWithoutAwesome = true; awesomeOnlyCounter = 0; }
            GetAwesome (awesomeCounter);
        });
        bonusCoinObserver.Subscribe (_ => GetBonusCoin ());
        // Slot 1 of level 20 clears only when the payload equals 1.
        getBossTimeObserver.Subscribe (n => {
            if (level == 20 && !clearedTasks[1] && n == 1) {
                screenController.ClearChallenge (taskLabels[level, 1]);
                clearedTasks[1] = true;
                SaveData.SetList ("clearedTasks", clearedTasks);
            }
        });
        // Unlike the other handlers, this one sets slot 2 without calling ClearChallenge, so no
        // clear is shown. Only the flag and the save data change.
        tutorialFinished.Subscribe (_ => {
            if (level == 0 && !clearedTasks[2]) { // 이때는 app start 씬으로 이동하기 전에 clear되어 있어야 해서 애니메이션보다 먼저 도전과제 완료해주는 것
                clearedTasks[2] = true;
                SaveData.SetList ("clearedTasks", clearedTasks);
            }
        });

        // reactiveLevel에 연동
        reactiveLevel = new ReactiveProperty<int> (SaveData.GetInt ("playerLevel", 0));
        reactiveLevel.Subscribe (n => {
            level = n;
            // At level 30 the saved flag list is replaced with three false entries.
            if (level == 30) { SaveData.SetList ("clearedTasks", new List<bool> { false, false, false }); }
            SaveData.SetInt ("playerLevel", n);
        });

        // Reads the same saved key that seeded reactiveLevel, so level ends up with the value the
        // subscription has already assigned.
        level = SaveData.GetInt ("playerLevel", 0);
    }

    // pointGetObserver에 연결
    private void GetPoint (int point) {
        // Handles each point event. Slot 0 point goals test for an exact match, so a value that
        // skips the target (9 then 11 at level 1) does not count. The streak goals use
        // awesomeOnlyCounter instead. The starting value of b does not matter, because the clear
        // step also requires clearedTasks[0] to be false.
        bool b = clearedTasks[0];
        gottenPoint = point;
        // Every point event extends the awesome streak, and the rating handler zeroes it on a
        // non-awesome rating.
        awesomeOnlyCounter++;
        // At level 0, a point of 3 counts only when a BattleManager was found on the main camera.
        // Unity's object truth test treats a missing component as false.
        if (level == 0 && !clearedTasks[0]) { if (point == 3 && battleManager) { b = true; } }
        if (level == 1 && !clearedTasks[0] && point == 10) { b = true; }
        if (level == 6 && !clearedTasks[0] && point == 20) { b = true; }
        // Level 9 needs six point events with no non-awesome rating between them (> 5). Levels 19
        // and 25 need 11 and 21.
        if (level == 9 && !clearedTasks[0] && awesomeOnlyCounter > 5) { b = true; }
        if (level == 12 && !clearedTasks[0] && point == 30) { b = true; }
        if (level == 17 && !clearedTasks[0] && point == 40) { b = true; }
        if (level == 19 && !clearedTasks[0] && awesomeOnlyCounter > 10) { b = true; }
        if (level == 23 && !clearedTasks[0] && point == 50) { b = true; }
        if (level == 25 && !clearedTasks[0] && awesomeOnlyCounter > 20) { b = true; }
        if (level == 26 && !clearedTasks[0] && point == 60) { b = true; }
        if (level == 29 && !clearedTasks[0] && point == 70) { b = true; }

        // The clear step repeated in every handler. It sets the flag so later events skip the
        // slot, shows this level's label for the slot, then saves all three flags.
        if (!clearedTasks[0] && b) { clearedTasks[0] = true; screenController.ClearChallenge (taskLabels[level, 0]); SaveData.SetList ("clearedTasks", clearedTasks); }
        b = false;

        // Slot 1 at levels 9 and 13 clears on any point scored while BattleManager reports blind
        // or opposite-camera play.
        if (level == 9 && !clearedTasks[1] && battleManager.GetIsBlind()) { b = true; }
        if (level == 13 && !clearedTasks[1] && battleManager.GetIsOppositCamera()) { b = true; }
        // Level 26 slot 1 needs two things at the same point event. The city stage (0) must be at
        // loop animation 4 or later, and the awesome streak must have reached six point events.
        if (level == 26 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 4 && awesomeOnlyCounter > 5) { b = true; } // andois wall
        if (!clearedTasks[1] && b) { clearedTasks[1] = true; screenController.ClearChallenge (taskLabels[level, 1]); SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    // coinGetObserver에 연결
    private void GetCoin (int coin) {
        // Coin goals use >=, so they fire on the first coin event whose value reaches the target.
        // Levels 10 and 27 also need the last point value to be at most 20 or 50 at that moment.
        // For example, at level 10 a coin value of 15 with gottenPoint 18 clears, but with
        // gottenPoint 21 it does not.
        bool b = false;

        if (level == 2 && !clearedTasks[0] && coin >= 10) { b = true; }
        if (level == 7 && !clearedTasks[0] && coin >= 20) { b = true; }
        if (level == 10 && !clearedTasks[0] && gottenPoint <= 20 && coin >= 15) { b = true; }
        if (level == 11 && !clearedTasks[0] && coin >= 30) { b = true; }
        if (level == 27 && !clearedTasks[0] && gottenPoint <= 50 && coin >= 50) { b = true; }

        if (!clearedTasks[0] && b) { clearedTasks[0] = true; screenController.ClearChallenge (taskLabels[level, 0]); SaveData.SetList ("clearedTasks", clearedTasks); }
        b = false;

        // Any positive coin value at level 0 clears slot 1.
        if (level == 0 && !clearedTasks[1] && coin > 0) { b = true; }
        // At level 22 nothing clears here. Each coin only records the current beat for the OffBeat
        // check in GetTrickName.
        if (level == 22 && !clearedTasks[1]) {
            // beatcounter==0 <- 판정이 나타나기 전이임
            // 몇 비트인지 일단 확보한 후에 판정이 시작했다고 가정하고 그때부터 출력되는 코인의 수 세기
            var id = Camera.main.GetComponent<GameManager>().BeatCounter.Value;
            gottenCoinIndex.Add(id);
        }
        // Level 25 counts coin events, not the coin value, while the park stage (2) is at loop
        // animation 3 or later. The 20th such event (> 19) clears slot 1.
        if (level == 25 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 3) {
            gottenCoin++;
            if (gottenCoin > 19) { b = true; }
        } // cinema's cinema2

        if (!clearedTasks[1] && b) { clearedTasks[1] = true; screenController.ClearChallenge(taskLabels[level, 1]); SaveData.SetList("clearedTasks", clearedTasks); }
    }

    // trickNameObserver에 연결
    private void GetTrickName (Trick trick) {
        // Handles each trick made. Slot 0 wants a specific trick at levels 14 to 16, or five
        // boss-battle tricks at level 24. Slot 1 checks depend on the loop animation shown, on
        // beat timing or on how many distinct tricks have appeared.
        bool b = false;

        if (level == 14 && !clearedTasks[0] && trick == Trick.SnareRoll) { b = true; }
        if (level == 15 && !clearedTasks[0] && trick == Trick.Break) { b = true; }
        if (level == 16 && !clearedTasks[0] && trick == Trick.QuickBeat) { b = true; }

        // Boss-battle tricks are counted at every level, and Reset zeroes the count. Level 24
        // clears on the fifth one (> 4).
        if (battleManager.GetIsBossBattle()) { gottenTrickNum++; }
        if (level == 24 && !clearedTasks[0] && gottenTrickNum > 4) { b = true; }

        if (!clearedTasks[0] && b) { screenController.ClearChallenge (taskLabels[level, 0]); clearedTasks[0] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
        b = false;

        // Levels 10, 11 and 12 need a named trick while the city, kitchen or park stage is at loop
        // animation 1 or later.
        if (level == 10 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 1 && trick == Trick.NiceBase) { b = true; } // meeting's declare
        if (level == 11 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 1 && showedAnimation[1] >= 1 && trick == Trick.NiceAccent) { b = true; } // meat's cooking
        if (level == 12 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 1 && trick == Trick.EightBeat) { b = true; } // park's quarrel
        // Level 16 collects distinct tricks, and the fifth different one clears the slot. A
        // repeated trick does not add to the count.
        if (level == 16 && !clearedTasks[1]) { if (!gottenTrick.Contains(trick)) { gottenTrick.Add(trick); } if (gottenTrick.Count() > 4) { b = true; } }
        // At level 21, a NiceBase stores its beat, and a NiceAccent clears if it lands fewer than
        // 24 beats later, counting around the BGM loop. With loop length L, a NiceBase at beat L -
        // 4 and a NiceAccent at beat 10 give (10 - (L - 4) + L) % L = 14, which is under 24. Each
        // new NiceBase moves the start point. The int.MinValue set by Reset marks that no NiceBase
        // has been seen yet.
        if (level == 21 && !clearedTasks[1]) {
            // nicebase를 먼저, nicebase 판정 후 24박 안에 nice accent 판정 시
            var id = Camera.main.GetComponent<GameManager>().BeatCounter.Value;
            if (trick == Trick.NiceBase) { gottenTrickBeatIndex = id; }
            if (trick == Trick.NiceAccent) { if (gottenTrickBeatIndex != int.MinValue && (id - gottenTrickBeatIndex + GameManager.BeatOfBGMLength) % GameManager.BeatOfBGMLength < 24) { b = true; } }
        }
        // At level 22, an OffBeat clears when at least three coins are recorded and the third most
        // recent one came after offset. offset is the beat 17 before now, moved up by one loop
        // length when the current beat is below 17. For example, at beat 30 the offset is 13, and
        // coins at beats 20, 25 and 28 qualify because 20 > 13.
        if (level == 22 && !clearedTasks[1]) {
            var id = Camera.main.GetComponent<GameManager>().BeatCounter.Value;
            int offset = id - 17 < 0 ? id + GameManager.BeatOfBGMLength - 17 : id - 17; // 24는 너무 엄격하다 싶어서 17정도로 숫자를 수정
            if (trick == Trick.OffBeat && gottenCoinIndex.Count() > 2 && gottenCoinIndex[gottenCoinIndex.Count() - 3] > offset) { b = true; }
        }
        // Level 24 needs a Tricky while the kitchen stage (1) is at loop animation 3 or later.
        if (level == 24 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 1 && showedAnimation[1] >= 3 && trick == Trick.Tricky) { b = true; } // intervier's tendency
       
        // Level 27 needs both Syncopation and SnareRoll, in either order, while the kitchen stage
        // is at loop animation 4 or later. Other tricks are skipped, so a count above 1 means both
        // have been seen.
        if (level == 27 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 1 && showedAnimation[1] >= 4) {
            if (trick == Trick.Syncopation || trick == Trick.SnareRoll) { if (!gottenTrick.Contains(trick)) { gottenTrick.Add(trick); } if (gottenTrick.Count() > 1) { b = true; } } 
        }
        // Covers the catch-then-trick order for level 28. A Break clears the slot when the member
        // last caught during park animation 4 or later is parkEnemyIDs[3]. The next line stores
        // the Break for the trick-then-catch order, which GetMember checks.
        if (level == 28 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 4 && gottenEnemy == parkEnemyIDs[3] && trick == Trick.Break) { b = true; }
        if (level == 28 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 4 && trick == Trick.Break) { gottenTrick.Add(trick); }
        // Level 29 clears once ten different tricks have appeared during the run.
        if (level == 29 && !clearedTasks[1]) {
            if (!gottenTrick.Contains(trick)) { gottenTrick.Add(trick); } if (gottenTrick.Count() > 9) { b = true; }
        }

        if (!clearedTasks[1] && b) { screenController.ClearChallenge (taskLabels[level, 1]); clearedTasks[1] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    // trickPointObserver에 연결
    private void GetTrickPoint (int point) {
        // Most trick point goals use > with one less than the labelled amount, so level 3's > 49
        // fires at 50, matching its label. Level 5 uses >= 30 and also needs no non-awesome rating
        // so far. Level 13 needs gottenPoint to be at most 20 when the trick points pass 199.
        bool b = false;

        if (level == 3 && !clearedTasks[0] && point > 49) { b = true; }
        if (level == 5 && !clearedTasks[0] && !beatWithoutAwesome && point >= 30) { b = true; }
        if (level == 8 && !clearedTasks[0] && point > 99) { b = true; }
        if (level == 13 && !clearedTasks[0] && gottenPoint < 21 && point > 199) { b = true; }
        if (level == 18 && !clearedTasks[0] && point > 299) { b = true; }
        if (level == 28 && !clearedTasks[0] && point > 599) { b = true; }

        if (!clearedTasks[0] && b) { screenController.ClearChallenge (taskLabels[level, 0]); clearedTasks[0] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
        b = false;

        // Levels 4 to 6 clear slot 1 on any trick point event once the city, kitchen or park stage
        // has recorded a loop animation. The >= 0 test holds for any non-negative index that
        // MeetAnimation stored.
        if (level == 4 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 0) { b = true; } // meetingtrick
        if (level == 5 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 1 && showedAnimation[1] >= 0) { b = true; } // meat's eat
        if (level == 6 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 0) { b = true; }

        if (!clearedTasks[1] && b) { screenController.ClearChallenge (taskLabels[level, 1]); clearedTasks[1] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    // 일단 rateGetObserver에 연결
    // 레벨 4 전용!
    // rateGetObserver에서 n == 3 펀에서 awesomeCounter가 계속 증가, n != 3 펀에서 beatWithoutAwesome == true, awesomeOnlyCounter = 0
    private void GetAwesome (int n) {
        // Receives the run total from the rating handler, not the streak. At level 4 the thirtieth
        // awesome rating therefore clears slot 0 even if other ratings came between.
        if (level == 4 && !clearedTasks[0] && n > 29) { screenController.ClearChallenge (taskLabels[level, 0]); clearedTasks[0] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    // 일단 memberGetObserver에 연결
    private void GetMember (string id) {
        // Handles each member caught. c collects slot 2, whose goal depends on the level: both
        // starting members at levels 1 to 3, one set member at most other levels, and repeat
        // catches at levels 13 and 29. b collects slot 1 for levels 17 to 19, 23 and 28.
        bool b = false;
        bool c = false;

        // Levels 1 to 3 want members 0 and 1 of the city, kitchen or park list, in either order.
        // The first one caught is kept in gottenEnemy, and catching it again changes nothing.
        // Catching the other one sets c and empties gottenEnemy. For example, at level 2
        // kitchen[1] is stored, then kitchen[0] arrives and sets c.
        if (0 < level && level < 4) {
            string firstEnemy = string.Empty;
            string secondEnemy = string.Empty;
            if (level == 1) { firstEnemy = cityEnemyIDs[0]; secondEnemy = cityEnemyIDs[1]; }
            if (level == 2) { firstEnemy = kitchenEnemyIDs[0]; secondEnemy = kitchenEnemyIDs[1]; }
            if (level == 3) { firstEnemy = parkEnemyIDs[0]; secondEnemy = parkEnemyIDs[1]; }

            if (gottenEnemy == string.Empty) { if (id == firstEnemy || id == secondEnemy) { gottenEnemy = id; } }
            if (gottenEnemy != string.Empty && gottenEnemy != id) { if (id == firstEnemy || id == secondEnemy) { c = true; gottenEnemy = string.Empty; } }
        }
        else if (level < 13) {
            // Levels 4 to 12 reach this branch. level % 3 picks the stage (1 city, 2 kitchen, 0
            // park) and floor((level + 2) / 3) picks the member. So level 4 wants city[2], 5
            // kitchen[2], 6 park[2], 7 city[3] and 12 park[4]. SetStrings uses the same formula
            // for the labels, so the two must change together.
            if (level % 3 == 1 && id == cityEnemyIDs[Mathf.FloorToInt(((float)(level + 2)) / 3)]) { c = true; }
            else if (level % 3 == 2 && id == kitchenEnemyIDs[Mathf.FloorToInt(((float)(level + 2)) / 3)]) { c = true; }
            else if (level % 3 == 0 && id == parkEnemyIDs[Mathf.FloorToInt(((float)(level + 2)) / 3)]) { c = true; }
        }
        else if (level == 13) {
            // At level 13, the first catch of an id goes into gottenEnemys1 and the second into
            // gottenEnemys2; later catches add nothing. Five members caught twice each clears slot
            // 2.
            if (!gottenEnemys1.Contains(id)) { gottenEnemys1.Add(id); }
            else if (!gottenEnemys2.Contains(id)) { gottenEnemys2.Add(id); }
            if (gottenEnemys2.Count() == 5) { c = true; }
        }
        else if (13 < level && level < 29) {
            // Levels 14 to 28 shift the rotation by one: level % 3 of 2 is city, 0 is kitchen and
            // 1 is park, and the index is floor((level + 1) / 3). Level 14 wants city[5], 15
            // kitchen[5], 16 park[5] and 28 park[9], so each list needs at least ten ids.
            // SetStrings uses the same formula.
            if (level % 3 == 2 && id == cityEnemyIDs[Mathf.FloorToInt(((float)(level + 1)) / 3)]) { c = true; }
            else if (level % 3 == 0 && id == kitchenEnemyIDs[Mathf.FloorToInt(((float)(level + 1)) / 3)]) { c = true; }
            else if (level % 3 == 1 && id == parkEnemyIDs[Mathf.FloorToInt(((float)(level + 1)) / 3)]) { c = true; }
        }
        else if (level == 29) {
            // Level 29 extends the repeat ladder to three lists. Ten members caught three times
            // each clears slot 2.
            if (!gottenEnemys1.Contains(id)) { gottenEnemys1.Add(id); }
            else if (!gottenEnemys2.Contains(id)) { gottenEnemys2.Add(id); }
            else if(!gottenEnemys3.Contains(id)) { gottenEnemys3.Add(id); }
            if (gottenEnemys3.Count() == 10) { c = true; }
        }

        // Levels 17 to 19 want member 1 of the stage, caught while that stage is at loop animation
        // 2 or later.
        if (level == 17 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 2 && id == cityEnemyIDs[1]) { b = true; } // cityStreet2
        if (level == 18 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 1 && showedAnimation[1] >= 2 && id == kitchenEnemyIDs[1]) { b = true; } // kitchen2 materials
        if (level == 19 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 2 && id == parkEnemyIDs[1]) { b = true; } // park2 outdoor
        // Level 23 collects distinct members caught while the city stage is at loop animation 3 or
        // later. The next line clears the slot once there are five of them.
        if (level == 23 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 3) { if (!gottenEnemys1.Contains(id)) { gottenEnemys1.Add(id); } } // cityStreet3
        if (level == 23 && gottenEnemys1.Count() == 5) { b = true; }
        // At level 28, during park animation 4 or later, every catch becomes gottenEnemy for the
        // trick-first check in GetTrickName. If this catch is parkEnemyIDs[3] and a Break is
        // already stored, slot 1 clears. Any other catch at level 28, including one outside the
        // animation, empties the stored Breaks. So no other member may be caught between the Break
        // and parkEnemyIDs[3].
        if (level == 28 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 4) { gottenEnemy = id; } // employee - boneCollector
        if (level == 28 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 2 && showedAnimation[1] >= 4 && id == parkEnemyIDs[3] && gottenTrick.Contains(Trick.Break)) { b = true; }
        else if (level == 28 && !clearedTasks[1]) { gottenTrick.Clear(); }

        // Slots 1 and 2 are cleared separately, so one catch can finish both.
        if (!clearedTasks[1] && b) { screenController.ClearChallenge(taskLabels[level, 1]); clearedTasks[1] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
        if (!clearedTasks[2] && c) { screenController.ClearChallenge (taskLabels[level, 2]); clearedTasks[2] = true; SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    // 일단 bossGetObserver에 연결
    private void GetBoss (string id) {
        // Handles each boss gained, and first zeroes the bonus-coin count so level 8 measures
        // bonus coins since the latest boss. Slot 0 at levels 20 to 22 wants member 0 of the stage
        // as the boss. Slot 1 wants the second and third boss of the run at levels 7 and 14. At
        // level 15 it wants a boss after more than four ignored beats.
        bool b = false;
        bool c = false;
        gottenBonusCoin = 0;

        if (level == 20 && !clearedTasks[0] && id == cityEnemyIDs[0]) { b = true; }
        if (level == 21 && !clearedTasks[0] && id == kitchenEnemyIDs[0]) { b = true; }
        if (level == 22 && !clearedTasks[0] && id == parkEnemyIDs[0]) { b = true; }

        gottenBossPoint++;
        // These are exact counts, so the check fires on the event that makes the count 2 at level
        // 7 or 3 at level 14.
        if (level == 7 && !clearedTasks[1] && gottenBossPoint == 2) { c = true; }
        if (level == 14 && !clearedTasks[1] && gottenBossPoint == 3) { c = true; }

        if (level == 15 && !clearedTasks[1] && ignoreNum > 4) { c = true; }

        if (!clearedTasks[0] && b) { clearedTasks[0] = true; screenController.ClearChallenge (taskLabels[level, 0]); SaveData.SetList ("clearedTasks", clearedTasks); }
        if (!clearedTasks[1] && c) { clearedTasks[1] = true; screenController.ClearChallenge (taskLabels[level, 1]); SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    /// <summary>
    /// Counts bonus coins since the last boss, since GetBoss resets the count. At level 8 the 32nd
    /// one (&gt; 31) clears slot 1.
    /// </summary>
    private void GetBonusCoin () {
        gottenBonusCoin++;
        if (level == 8 && !clearedTasks[1] && gottenBonusCoin > 31) { clearedTasks[1] = true; screenController.ClearChallenge(taskLabels[level, 1]); SaveData.SetList ("clearedTasks", clearedTasks); }
    }

    /// <summary>
    /// Records the furthest loop animation reached, together with the stage index saved at that
    /// moment. The stage is read again only when the index rises. For example, indexes 2 then 1
    /// leave [stage, 2] in place. Because the handlers test showedAnimation[1] &gt;= n, reaching a
    /// later animation also satisfies goals tied to an earlier one.
    /// </summary>
    private void MeetAnimation(int index) {
        if (showedAnimation != null && showedAnimation.Length > 1) {
            if (showedAnimation[1] < index) { showedAnimation = new int[] { SaveData.GetInt("stageIndex", 0), index }; } // 새로운 index가 기존의 index보다 더 높은 수여야 덮어씌우도록 조정해줌
        }
        else { showedAnimation = new int[] { SaveData.GetInt("stageIndex", 0), index }; }

        // Each call at level 23 that finds the city stage at animation 3 or later starts a fresh
        // measurement. The awesome streak and the non-awesome flag restart, and the current point
        // is kept in keepGottenPoint.
        if (level == 23 && !clearedTasks[1] && showedAnimation != null && showedAnimation[0] == 0 && showedAnimation[1] >= 3) { // cityStreet3
            beatWithoutAwesome = false; keepGottenPoint = gottenPoint; awesomeOnlyCounter = 0;
        }
    }

    /// <summary>
    /// Builds every label from localized format strings. When the saved localizeLang is localizeKr,
    /// many labels are built a second time with Korean particle types instead of Indefinite, and
    /// loop animation names then get no particle. The numbers passed in are the targets shown to
    /// the player, so keep them in step with the handler checks.
    /// </summary>
    private void SetStrings () {
        // 현지화 string으로 도전 과제 설명을 set
        // 레벨 클리어 배열(taskLabels)
        // 0
        taskLabels[0, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 3);
        taskLabels[1, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 10);
        taskLabels[2, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetCoin), 10);
        taskLabels[3, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetTrickPoint), 50);
        taskLabels[4, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetAwesome), LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME"), 30);
        taskLabels[5, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTrickPointWithAwesome), 30, LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME"));
        taskLabels[6, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 20);
        taskLabels[7, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetCoin), 20);
        taskLabels[8, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetTrickPoint), 100);
        taskLabels[9, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetPointWithAwesome), 5, LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME"));
        taskLabels[10, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetCoinInPoint), 15, 20);
        taskLabels[11, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetCoin), 60);
        taskLabels[12, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 30);
        taskLabels[13, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTrickPointInPoint), 200, 20);
        // Slot 0 of rows 14 to 16 names a trick key. The default build uses an indefinite particle
        // and the Korean build uses the objective one.
        taskLabels[14, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle("T_SNAREROLL", LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[14, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle ("T_SNAREROLL", LocalizationManager.ParticleType.Objective));
        }
        taskLabels[15, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle("T_BREAK", LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[15, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle ("T_BREAK", LocalizationManager.ParticleType.Objective));
        }
        taskLabels[16, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle("T_QUICKBEAT", LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[16, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTrick), LocalizationManager.instance.GetLocalizedValueParticle ("T_QUICKBEAT", LocalizationManager.ParticleType.Objective));
        }
        taskLabels[17, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 40);
        taskLabels[18, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetTrickPoint), 300);
        taskLabels[19, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetPointWithAwesome), 10, LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME"));
        taskLabels[20, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[0], LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[20, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle (cityEnemyName[0], LocalizationManager.ParticleType.Objective));
        }
        taskLabels[21, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle (kitchenEnemyName[0], LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[21, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle (kitchenEnemyName[0], LocalizationManager.ParticleType.Objective));
        }
        taskLabels[22, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[0], LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[22, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalAsABoss), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[0], LocalizationManager.ParticleType.Objective));
        }
        taskLabels[23, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 50);
        taskLabels[24, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTricksInBoss), 5);
        taskLabels[25, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetPointWithAwesome), 20, LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME"));
        taskLabels[26, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 60);
        taskLabels[27, 0] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetCoinInPoint), 50, 50);
        taskLabels[28, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetTrickPoint), 600);
        taskLabels[29, 0] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetPoint), 70);
        // 1
        taskLabels[0, 1] = LocalizationManager.instance.GetLocalizedValue (stringGetACoin);
        taskLabels[1, 1] = LocalizationManager.instance.GetLocalizedValue (stringMoleBeat);
        taskLabels[2, 1] = LocalizationManager.instance.GetLocalizedValue (stringIgnore);
        taskLabels[3, 1] = LocalizationManager.instance.GetLocalizedValue (stringUFO);
        // Slot 1 labels from row 4 onward end with the stage name in parentheses, naming the stage
        // whose loop animation the goal refers to.
        taskLabels[4, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowATrick), LocalizationManager.instance.GetLocalizedValueParticle (cityLoopAnimeName[0], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[0]) + ")";
        taskLabels[5, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowATrick), LocalizationManager.instance.GetLocalizedValueParticle (kitchenLoopAnimeName[0], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        taskLabels[6, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowATrick), LocalizationManager.instance.GetLocalizedValueParticle (parkLoopAnimeName[0], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        taskLabels[7, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringClearBoss), 2);
        taskLabels[8, 1] = LocalizationManager.instance.GetLocalizedValue (stringGetBonusCoins);
        taskLabels[9, 1] = LocalizationManager.instance.GetLocalizedValue (stringClearBlind);
        taskLabels[10, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_NICEBASE", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle(cityLoopAnimeName[1], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[0]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[10, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_NICEBASE", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(cityLoopAnimeName[1])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[0]) + ")";
        }

        taskLabels[11, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_NICEACCENT", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (kitchenLoopAnimeName[1], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[11, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_NICEACCENT", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(kitchenLoopAnimeName[1])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        }

        taskLabels[12, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_EIGHTBEAT", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (parkLoopAnimeName[1], LocalizationManager.ParticleType.DefiniteTo)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[12, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringShowTheTrickToAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_EIGHTBEAT", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(parkLoopAnimeName[1])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        }
        taskLabels[13, 1] = LocalizationManager.instance.GetLocalizedValue (stringClearWithOppositCamera);
        taskLabels[14, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringClearBoss), 3);
        taskLabels[15, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringClearBossAfterPass), 5);
        taskLabels[16, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringMakeKindsOfTrick), 5);
        taskLabels[17, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (cityEnemyName[1], LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (cityLoopAnimeName[2], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[0]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[17, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (cityEnemyName[1], LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(cityLoopAnimeName[2])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[0]) + ")";
        }
        taskLabels[18, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (kitchenEnemyName[1], LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (kitchenLoopAnimeName[2], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[18, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (kitchenEnemyName[1], LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(kitchenLoopAnimeName[2])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        }
        taskLabels[19, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[1], LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (parkLoopAnimeName[2], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[19, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheAnimalFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[1], LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(parkLoopAnimeName[2])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        }
        taskLabels[20, 1] = LocalizationManager.instance.GetLocalizedValue (stringGetABossInATurn);
        // The Korean build joins the two tricks with the enumerative particle on the first and the
        // objective particle on the second.
        taskLabels[21, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringMakeTheTrickAfterTheTrick),
            LocalizationManager.instance.GetLocalizedValueParticle("T_NICEBASE", LocalizationManager.ParticleType.Indefinite),
            LocalizationManager.instance.GetLocalizedValueParticle("T_NICEACCENT", LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[21, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringMakeTheTrickAfterTheTrick),
                LocalizationManager.instance.GetLocalizedValueParticle("T_NICEBASE", LocalizationManager.ParticleType.enumerative),
                LocalizationManager.instance.GetLocalizedValueParticle("T_NICEACCENT", LocalizationManager.ParticleType.Objective));
        }
        taskLabels[22, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetCoinsWithTheTrick), 2, LocalizationManager.instance.GetLocalizedValueParticle("T_OFFBEAT", LocalizationManager.ParticleType.Indefinite));
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[22, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetCoinsWithTheTrick), 2, LocalizationManager.instance.GetLocalizedValueParticle("T_OFFBEAT", LocalizationManager.ParticleType.Objective));
        }
        taskLabels[23, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetKindsOfAnimalsFrontOfTheAnime),
            5, LocalizationManager.instance.GetLocalizedValueParticle(cityLoopAnimeName[3], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[23, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetKindsOfAnimalsFrontOfTheAnime),
                5, LocalizationManager.instance.GetLocalizedValue(cityLoopAnimeName[3])) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        }
        taskLabels[24, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheTrickFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle("T_TRICKY", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle(kitchenLoopAnimeName[3], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[24, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetTheTrickFrontOfTheAnime), LocalizationManager.instance.GetLocalizedValueParticle ("T_TRICKY", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(kitchenLoopAnimeName[3])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        }
        taskLabels[25, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetCoinsFrontOfTheAnime),
            20, LocalizationManager.instance.GetLocalizedValueParticle(parkLoopAnimeName[3], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[25, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetCoinsFrontOfTheAnime),
                20, LocalizationManager.instance.GetLocalizedValue(parkLoopAnimeName[3])) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")";
        }
        taskLabels[26, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetAnimalsFrontOfTheAnime),
            5, LocalizationManager.instance.GetLocalizedValueParticle("RATE_AWESOME", LocalizationManager.ParticleType.Indefinite),
            LocalizationManager.instance.GetLocalizedValueParticle(cityLoopAnimeName[4], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[26, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetAnimalsFrontOfTheAnime),
                5, LocalizationManager.instance.GetLocalizedValueParticle("RATE_AWESOME", LocalizationManager.ParticleType.Objective),
                LocalizationManager.instance.GetLocalizedValue(cityLoopAnimeName[4])) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        }
        taskLabels[27, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTricks), LocalizationManager.instance.GetLocalizedValueParticle("T_SYNCOPATION", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle("T_SNAREROLL", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle(kitchenLoopAnimeName[4], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[27, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringMakeTheTricks), LocalizationManager.instance.GetLocalizedValueParticle ("T_SYNCOPATION", LocalizationManager.ParticleType.enumerative), LocalizationManager.instance.GetLocalizedValueParticle ("T_SNAREROLL", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(kitchenLoopAnimeName[4])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[1]) + ")";
        }

        taskLabels[28, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetAnimalWithTrick), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[3], LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle ("T_BREAK", LocalizationManager.ParticleType.Indefinite), LocalizationManager.instance.GetLocalizedValueParticle (parkLoopAnimeName[4], LocalizationManager.ParticleType.Definite)) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            taskLabels[28, 1] = string.Format (LocalizationManager.instance.GetLocalizedValue (stringGetAnimalWithTrick), LocalizationManager.instance.GetLocalizedValueParticle (parkEnemyName[3], LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValueParticle ("T_BREAK", LocalizationManager.ParticleType.Objective), LocalizationManager.instance.GetLocalizedValue(parkLoopAnimeName[4])) + " (" + LocalizationManager.instance.GetLocalizedValue (stageNames[2]) + ")";
        }
        taskLabels[29, 1] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringMakeKindsOfTrick), 10);
        // 2
        LocalizationManager.ParticleType particleType = LocalizationManager.ParticleType.Indefinite;
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            particleType = LocalizationManager.ParticleType.Objective;
        }
        taskLabels[0, 2] = LocalizationManager.instance.GetLocalizedValue(stringTutorial);
        // The format string for member goals, filled below with either one name or a joined pair
        // of names.
        string gottenStr = LocalizationManager.instance.GetLocalizedValue(stringGetMember);
        string getMember = LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[0], particleType) +
            LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            getMember = LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[0], LocalizationManager.ParticleType.enumerative) +
                LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
        }
        taskLabels[1, 2] = string.Format(gottenStr, getMember);
        getMember = LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[0], LocalizationManager.ParticleType.Indefinite) +
            LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[1]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            getMember = LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[0], LocalizationManager.ParticleType.enumerative) +
                LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[1]) + ")";
        }
        taskLabels[2, 2] = string.Format(gottenStr, getMember);
        getMember = LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[0], LocalizationManager.ParticleType.Indefinite) +
            LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")";
        if (SaveData.GetString("localizeLang") == "localizeKr") {
            getMember = LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[0], LocalizationManager.ParticleType.enumerative) +
                LocalizationManager.instance.GetLocalizedValue(stringAnd) + LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[1], particleType) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")";
        }
        taskLabels[3, 2] = string.Format(gottenStr, getMember);
        // Rows 4 to 12 mirror the formula in GetMember: i % 3 picks the stage and floor((i + 2) /
        // 3) picks the member. For example, row 7 names city member 3.
        for (int i = 4; i < 13; i ++) {
            if (i % 3 == 1) { taskLabels[i, 2] = 
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[Mathf.FloorToInt(((float)(i + 2)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")"; }
            else if (i % 3 == 2) {
                taskLabels[i, 2] = 
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[Mathf.FloorToInt(((float)(i + 2)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[1]) + ")"; }
            else if (i % 3 == 0) {
                taskLabels[i, 2] = 
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[Mathf.FloorToInt(((float)(i + 2)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")"; }
        }
        // Rows 13 and 29 describe the repeat goals: five members caught twice and ten members
        // caught three times.
        taskLabels[13, 2] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetKindsOfAnimals), 5, 2);
        // Rows 14 to 28 use the shifted formula from GetMember, floor((i + 1) / 3). For example,
        // row 20 names city member 7.
        for (int i = 14; i < 29; i++) {
            if (i % 3 == 2) {
                taskLabels[i, 2] =
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(cityEnemyName[Mathf.FloorToInt(((float)(i + 1)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[0]) + ")";
            }
            else if (i % 3 == 0) {
                taskLabels[i, 2] =
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(kitchenEnemyName[Mathf.FloorToInt(((float)(i + 1)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[1]) + ")";
            }
            else if (i % 3 == 1) {
                taskLabels[i, 2] =
                    string.Format(gottenStr, LocalizationManager.instance.GetLocalizedValueParticle(parkEnemyName[Mathf.FloorToInt(((float)(i + 1)) / 3)], particleType)) + " (" + LocalizationManager.instance.GetLocalizedValue(stageNames[2]) + ")";
            }
        }
        taskLabels[29, 2] = string.Format(LocalizationManager.instance.GetLocalizedValue(stringGetKindsOfAnimals), 10, 3);
        // Row 30 follows the last level. Its first and third labels are fixed text, and the middle
        // one comes from the CL_CLEARALL key.
        taskLabels[30, 0] = "***";
        taskLabels[30, 1] = LocalizationManager.instance.GetLocalizedValue("CL_CLEARALL");
        taskLabels[30, 2] = "***";
    }

    /// <summary>
    /// Builds a new array on each call, so callers cannot change the stored labels through it.
    /// </summary>
    public string[] GetTaskLabels () {
        string[] result = { taskLabels[level, 0], taskLabels[level, 1], taskLabels[level, 2] };
        return result;
    }

    /// <summary>
    /// Returns a new array of the current flags, so callers cannot change clearedTasks through it.
    /// </summary>
    public bool[] GetIsCleared () {
        bool[] result = { clearedTasks[0], clearedTasks[1], clearedTasks[2] };
        return result;
    }

    /// <summary>
    /// Shows the current level's labels and flags, and leaves all counters untouched.
    /// </summary>
    public void ShowChallenges () {
        string[] labels = { taskLabels[level, 0], taskLabels[level, 1], taskLabels[level, 2] };
        bool[] isCleared = { clearedTasks[0], clearedTasks[1], clearedTasks[2] };
        screenController.ShowChallengeUI (labels, isCleared);
    }

    /// <summary>
    /// Copies the labels and flags, starts the delayed display, then calls Reset at once. Reset
    /// clears only counters, so the display still matches the state at the time of the call.
    /// </summary>
    public void ShowAndHideChallenges () {
        string[] labels = { taskLabels[level, 0], taskLabels[level, 1], taskLabels[level, 2] };
        bool[] isCleared = { clearedTasks[0], clearedTasks[1], clearedTasks[2] };
        StartCoroutine (LateShowAndHide (labels, isCleared));
        Reset ();
    }

    /// <summary>
    /// Waits three frames before showing anything, and shows no UI at level 30.
    /// </summary>
    IEnumerator LateShowAndHide (string[] labels, bool[] isCleared) {
        yield return null;
        yield return null;
        yield return null;
        if (level < 30) { screenController.ShowAndHideChallengeUI (labels, isCleared); } // level 30은 튜토리얼 선택지
    }

    /// <summary>
    /// Finishes a level. It reports the completed level to Unity Analytics and shows this level's
    /// labels next to the next level's with the new level number. It then advances level, saves it
    /// and sets the three flags to false. Because it reads row level + 1, it needs level to be at
    /// most 29. It changes level directly, not through reactiveLevel.
    /// </summary>
    public void ClearAll () {
        //////////////////////////////
        // Analytics Level Complete //
        //////////////////////////////
        AnalyticsEvent.LevelComplete(
            level,
            null
        );
        string[] labels = { taskLabels[level, 0], taskLabels[level, 1], taskLabels[level, 2] };
        string[] nextLabels = { taskLabels[level + 1, 0], taskLabels[level + 1, 1], taskLabels[level + 1, 2] };
        screenController.ShowClearAll (labels, nextLabels, level + 1);
        level++;
        SaveData.SetInt ("playerLevel", level);
        for (int i = 0; i < clearedTasks.Count; i++) {
            clearedTasks[i] = false;
        }
        SaveData.SetList ("clearedTasks", clearedTasks);
    }

    /// <summary>
    /// Reads the in-memory flags, so it reflects every clear made since Start.
    /// </summary>
    public bool CheckAllCleared() {
        return clearedTasks[0] && clearedTasks[1] && clearedTasks[2];
    }

    /// <summary>
    /// Clears every per-run counter and collection but not the flags or the level. Progress toward
    /// multi-event goals restarts, while finished slots stay finished. gottenTrickBeatIndex goes
    /// back to int.MinValue, the marker for no NiceBase yet.
    /// </summary>
    private void Reset () {
        gottenEnemy = string.Empty;
        gottenEnemys1.Clear();
        gottenEnemys2.Clear();
        gottenEnemys3.Clear();
        gottenTrick.Clear();
        gottenCoinIndex.Clear();

        awesomeCounter = 0;
        awesomeOnlyCounter = 0;
        beatWithoutAwesome = false;
        gottenPoint = 0;
        gottenBossPoint = 0;
        showedAnimation = null;
        gottenBonusCoin = 0;
        ignoreNum = 0;
        gottenTrickNum = 0;
        gottenTrickBeatIndex = int.MinValue;
        gottenCoin = 0;
        keepGottenPoint = 0;
    }

}
