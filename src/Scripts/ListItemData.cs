/*
 * A per-id record saved for members and buildings, holding counts, 32 score slots, level, power,
 * cost and building flags.
 */
using System;

// メンバーと建物の id ごとに保存する記録
[Serializable]
public class ListItemData
{
    // メンバー
    public int ownedNum;
    public int showedNum;
    public int exNum;
    public int exThreshold = 1; // 初めて捕まえた動物はそのまま仲間になる
    public int[] score = new int[32];
    public bool isMuted;
    public int level = 1;
    public int power = 1;
    // 建物（メンバーはレベルアップの費用）
    public int cost = 100;
    public bool isUnlockBuilding;
    public bool isShowingBuilding;
}
