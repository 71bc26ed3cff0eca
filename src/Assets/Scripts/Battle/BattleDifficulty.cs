using System.Collections.Generic;
using UnityEngine;

// 敵のパターンの難しさ。成功で上がり、失敗で下がる（BattleData.nextDifficulty）
// 0: 休み 2: 下(キック) 4,6: 左右(ハイハット) 8: 上(スネア) 5: コイン
public class BattleDifficulty
{
    /// <summary>
    /// Has no upper bound; every three levels move to the next score, stopping at the last one.
    /// </summary>
    int level;

    // Easy は 8 拍、Normal は 16 拍、Hard は 32 拍（RecordManager の書き出しと同じ形）
    static readonly int[][] easyScores = {
        new int[] {2, 0, 0, 0, 2, 0, 0, 0},
        new int[] {2, 0, 0, 0, 8, 0, 5, 0},
        new int[] {2, 0, 2, 0, 8, 0, 0, 0},
        new int[] {2, 0, 4, 0, 8, 0, 5, 0},
        new int[] {2, 0, 8, 0, 2, 0, 8, 0},
        new int[] {2, 2, 0, 0, 8, 0, 6, 0},
        new int[] {2, 0, 4, 6, 8, 0, 5, 0},
        new int[] {2, 2, 8, 0, 2, 2, 8, 0},
    };
    static readonly int[][] normalScores = {
        new int[] {2, 0, 0, 0, 8, 0, 0, 0, 2, 0, 0, 0, 8, 0, 0, 0},
        new int[] {2, 0, 0, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 5, 0},
        new int[] {2, 0, 4, 0, 8, 0, 0, 0, 2, 0, 6, 0, 8, 0, 0, 0},
        new int[] {2, 0, 0, 2, 8, 0, 0, 0, 2, 0, 0, 2, 8, 0, 5, 0},
        new int[] {2, 0, 4, 0, 8, 0, 6, 0, 2, 0, 4, 0, 8, 0, 6, 0},
        new int[] {2, 2, 0, 0, 8, 0, 4, 0, 2, 2, 0, 0, 8, 0, 6, 5},
        new int[] {2, 0, 8, 0, 4, 0, 8, 0, 2, 0, 8, 0, 6, 0, 8, 0},
        new int[] {2, 0, 0, 8, 0, 0, 4, 0, 2, 0, 0, 8, 0, 0, 6, 5},
    };
    static readonly int[][] hardScores = {
        new int[] {2, 0, 0, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 0, 0, 2, 0, 0, 0, 8, 0, 0, 0, 2, 0, 2, 0, 8, 0, 5, 0},
        new int[] {2, 0, 4, 0, 8, 0, 0, 0, 2, 0, 6, 0, 8, 0, 0, 0, 2, 0, 4, 0, 8, 0, 5, 0, 2, 0, 6, 0, 8, 0, 0, 0},
        new int[] {2, 0, 0, 2, 8, 0, 0, 0, 2, 0, 0, 2, 8, 0, 4, 0, 2, 0, 0, 2, 8, 0, 0, 0, 2, 0, 0, 2, 8, 0, 6, 5},
        new int[] {2, 0, 4, 0, 8, 0, 6, 0, 2, 0, 4, 0, 8, 0, 6, 0, 2, 2, 0, 0, 8, 0, 4, 0, 2, 2, 0, 0, 8, 0, 6, 5},
        new int[] {2, 0, 8, 0, 4, 0, 8, 0, 2, 0, 8, 0, 6, 0, 8, 0, 2, 0, 0, 8, 0, 0, 4, 0, 2, 0, 0, 8, 0, 0, 6, 5},
        new int[] {2, 2, 8, 0, 4, 0, 8, 0, 2, 2, 8, 0, 6, 0, 8, 0, 2, 0, 8, 8, 4, 0, 8, 0, 2, 0, 8, 8, 6, 0, 8, 5},
    };
    // Extreme は 16 分の細かい動き
    static readonly int[][] extremeScores = {
        new int[] {2, 0, 2, 0, 8, 0, 2, 0, 2, 0, 2, 0, 8, 0, 4, 0, 2, 0, 2, 0, 8, 0, 2, 0, 2, 0, 6, 0, 8, 0, 8, 5},
        new int[] {2, 0, 4, 6, 8, 0, 4, 6, 2, 0, 4, 6, 8, 0, 8, 0, 2, 0, 6, 4, 8, 0, 6, 4, 2, 0, 6, 4, 8, 0, 8, 5},
        new int[] {2, 2, 8, 0, 2, 2, 8, 0, 4, 6, 8, 0, 4, 6, 8, 0, 2, 8, 2, 8, 4, 0, 6, 0, 2, 8, 2, 8, 6, 0, 4, 5},
        new int[] {2, 8, 4, 8, 2, 8, 6, 8, 2, 8, 4, 8, 2, 8, 6, 8, 2, 2, 8, 8, 4, 4, 6, 6, 2, 2, 8, 8, 6, 6, 4, 5},
    };
    // チュートリアル: 0,1 はタップ、2 は下、3 は上と左右、4 はコイン
    static readonly int[][] tutorialScores = {
        new int[] {2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0},
        new int[] {2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 2, 0, 2, 0, 0, 0},
        new int[] {2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0, 2, 0, 0, 0},
        new int[] {2, 0, 0, 0, 8, 0, 0, 0, 2, 0, 0, 0, 4, 0, 0, 0},
        new int[] {5, 0, 5, 0, 5, 0, 5, 0, 5, 0, 5, 0, 0, 0, 0, 0},
    };

    int[][] GetScores()
    {
        // Defaults to 1. Any value other than Easy, Normal or Hard selects the extreme scores.
        int difficulty = SaveData.GetInt("difficulty", 1);
        if (difficulty == (int)Difficulty.Easy)
        {
            return easyScores;
        }
        else if (difficulty == (int)Difficulty.Normal)
        {
            return normalScores;
        }
        else if (difficulty == (int)Difficulty.Hard)
        {
            return hardScores;
        }
        return extremeScores;
    }

    public void ResetDifficulty()
    {
        level = 0;
    }

    public int GetDifficultyIndex()
    {
        // Level 7 gives index 2. Hard has six scores, so level 15 and above all use the last one.
        return Mathf.Clamp(level / 3, 0, GetScores().Length - 1);
    }

    // 4, 8, 16, 32 拍。最初のターンは半分
    public int GetBattleLength(int turnNum)
    {
        // Taken from the first score, so every score in a table must be this long, because
        // GetScore copies this many. Turn 0 gets half, for example 8 of 16 steps.
        int length = GetScores()[0].Length;
        return turnNum <= 0 ? length / 2 : length;
    }

    public int[] GetScore(int turnNum, int nextDifficulty)
    {
        // Never drops below zero, so repeated failures at the start stay on the first score.
        level = Mathf.Max(0, level + nextDifficulty);
        int[] score = GetScores()[GetDifficultyIndex()];
        int[] result = new int[GetBattleLength(turnNum)];
        // Copies so callers can change the result without touching the static tables; a halved
        // first turn keeps only the opening half.
        System.Array.Copy(score, result, result.Length);
        return result;
    }

    // 今のステージの動物: 最初の二匹と、見せている建物が連れてくる動物（建物 i なら動物 i+2）
    public string GetEnemyIndex(int beatLength)
    {
        ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();
        string[] enemys = resourceManager.GetIdEnemys();
        string[] buildings = resourceManager.GetIdBuildings();
        // Needs at least two enemy ids. A shown building i adds enemy i+2, and the loop stops
        // where the enemies run out.
        List<string> candidates = new List<string> { enemys[0], enemys[1] };
        for (int i = 0; i < buildings.Length && i + 2 < enemys.Length; i++)
        {
            if (SaveData.GetClass<ListItemData>(buildings[i], new ListItemData()).isShowingBuilding)
            {
                candidates.Add(enemys[i + 2]);
            }
        }
        // The integer Random.Range excludes its upper bound, so every candidate index can be
        // picked.
        return candidates[Random.Range(0, candidates.Count)];
    }

    public int[] GetEmptyScore(int length)
    {
        return new int[length];
    }

    public int[] GetTutorialScore(int turn)
    {
        // Turns past the end repeat the last tutorial score, and Clone keeps the static table
        // unchanged.
        return (int[])tutorialScores[Mathf.Clamp(turn, 0, tutorialScores.Length - 1)].Clone();
    }
}
