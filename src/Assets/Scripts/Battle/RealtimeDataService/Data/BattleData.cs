using System.Collections.Generic;
using UniRx;
using UnityEngine;

// 一回のバトルの状態
public class BattleData
{
    public BattleStateReactiveProperty battleState = new BattleStateReactiveProperty(BattleState.None);

    // カウンター
    public ReactiveProperty<int> pointCounter = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> comboCounter = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> coinCounter = new ReactiveProperty<int>(0);
    public int coinCounterWithoutBonus;
    public int[] eachRate = new int[3]; // awesome, brilliant, cool
    public int trickPoint;
    public int topScore;

    // 敵
    public List<GameObject> enemys = new List<GameObject>();
    public string enemyId;
    public int[] score;      // 敵のパターン
    public int[] playerBeat; // プレイヤーの自由な動き（16拍ごと）

    // ターンと拍
    public int turnNum;
    public int startBeat;
    public int beatIndexOfFirstBeat;
    public float playerPosZOfFirstBeat;
    public float playerPosZOfEvery16;
    public int nextDifficulty;
    public int bonusIndexFirst, bonusIndexLast;
    public int ufoClearCounter;
    public int bossCounter;
    public float bossHP;
    public float coinRate = 0.2f; // RemoteSettings の既定値

    // フラグ
    public bool isTutorial;
    public bool isSuccessTutorialTask;
    public bool isBoss;
    public bool isFirstBattle;
    public bool isOnlyAwesome = true;
    public bool dontChangeScore;
    public bool isRetryGame;
    public bool isGameOvered;
    public bool isFailedAction;
    public bool isFromBonus;

    public void StartBattle()
    {
        pointCounter.Value = 0;
        comboCounter.Value = 0;
        coinCounter.Value = 0;
        coinCounterWithoutBonus = 0;
        eachRate = new int[3];
        trickPoint = 0;
        topScore = SaveData.GetInt("topScore" + (Difficulty)SaveData.GetInt("difficulty", 1), 0);

        score = null;
        playerBeat = new int[16];
        turnNum = 0;
        nextDifficulty = 0;
        ufoClearCounter = 0;
        bossCounter = 0;
        isFirstBattle = true;
        isOnlyAwesome = true;
        dontChangeScore = false;
        isRetryGame = false;
        isGameOvered = false;
        isFailedAction = false;
        isFromBonus = false;
    }

    // 次のターンの準備
    public void PrepareBattle(bool isRetryGetting)
    {
        isFailedAction = false;
        if (isRetryGetting)
        {
            dontChangeScore = true; // 同じパターンでもう一度
        }
    }

    // 目隠しのドローンと特別なカメラ
    public void SetObstable(DroneController droneController, CameraController cameraController)
    {
        if (IsBlindTurn(turnNum))
        {
            droneController.ShowDrone(1);
        }
        cameraController.isElegulerCamera = turnNum >= 14 && turnNum % BattleManager.BossTime == 4;
    }

    public bool IsBlindTurn(int turn)
    {
        return turn >= 10 && turn % BattleManager.BossTime == 2;
    }

    public void DetectScore(BattleDifficulty battleDifficulty)
    {
        if (!dontChangeScore || score == null)
        {
            score = battleDifficulty.GetScore(turnNum, nextDifficulty);
        }
        nextDifficulty = 0;
    }

    // ターンの最初の拍と、その拍でのプレイヤーの位置
    public void ChangeTurn(int currentBeatIndex, GameObject player)
    {
        beatIndexOfFirstBeat = currentBeatIndex;
        playerPosZOfFirstBeat = player.transform.position.z + GameManager.WalkSpeed.Value * GameManager.TimePer16Beat / 2;
    }

    public void Reset()
    {
        enemys.Clear();
        score = null;
        isBoss = false;
        dontChangeScore = false;
        isFailedAction = false;
    }
}
