/*
 * Stores wall-clock timestamps as invariant-culture strings in SaveData and turns them into
 * elapsed or remaining time spans for a login bonus, stage changes and a coin advert. Each event
 * has a pair of methods: a Save method records the current time under one key, and a Get method
 * parses that key back and subtracts it from now. The order matters, because a Get before any Save
 * falls back to a default time. The login bonus and stage-change timers share the
 * maxTimeLoginBonus window, so changing it moves both.
 */
using System;
using System.Globalization;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Window length in hours; with 3, both the bonus cap and the stage-change interval are 180
    /// minutes.
    /// </summary>
    public static float maxTimeLoginBonus = 3f; //  (hour)

    public void SaveLastBonusTime()
    {
        var now = DateTime.Now;
        // Invariant culture keeps the saved string readable by the invariant-culture parse in the
        // Get methods, whatever the device locale.
        string nowString = now.ToString(CultureInfo.InvariantCulture);
        SaveData.SetString("lastBonusTime", nowString);
    }

    public void SaveLastPauseTime()
    {
        var now = DateTime.Now;
        string nowString = now.ToString(CultureInfo.InvariantCulture);
        SaveData.SetString("lastPauseTime", nowString);
    }

    public TimeSpan GetTimeFromLastBonus()
    {
        // With no saved time the default is now, so a first-time player gets roughly zero elapsed
        // time, not a full bonus.
        string lastLoginTimeString = SaveData.GetString("lastBonusTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        var lastLoginTime = DateTime.Parse(lastLoginTimeString, CultureInfo.InvariantCulture);
        DateTime now = DateTime.Now;
        TimeSpan timeFromLastLogin = now - lastLoginTime;
        // Caps the result at the window, so 5 hours since the last bonus reports 3 hours.
        if (TimeSpan.FromHours(maxTimeLoginBonus) < timeFromLastLogin)
            timeFromLastLogin = TimeSpan.FromHours(maxTimeLoginBonus);
        return timeFromLastLogin;
    }

    public TimeSpan GetTimeFromLastPause()
    {
        // Missing key defaults to now, giving about zero time paused.
        string lastLoginTimeString = SaveData.GetString("lastPauseTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        var lastLoginTime = DateTime.Parse(lastLoginTimeString, CultureInfo.InvariantCulture);
        DateTime now = DateTime.Now;
        TimeSpan timeFromLastLogin = now - lastLoginTime;
        return timeFromLastLogin;
    }

    //3時間ログインしてないと1に,ソーシャルゲームのログインボーナスは非常に複雑なのでこれくらいにしておく
    public float GetAmountOfLimit()
    {
        // Because the elapsed time is capped, the fill ratio stops at 1; 90 minutes elapsed gives
        // 90 / 180 = 0.5.
        return (float)GetTimeFromLastBonus().TotalMinutes / (float)TimeSpan.FromHours(maxTimeLoginBonus).TotalMinutes;
    }

    public void SaveChangeStageTime()
    {
        var now = DateTime.Now;
        string nowString = now.ToString(CultureInfo.InvariantCulture);
        SaveData.SetString("lastChangeStageTime", nowString);
    }

    public TimeSpan GetTimeToNexchange()
    {
        // A missing key counts as changed just now, so the full window remains before the first
        // change.
        string lastLoginTimeString = SaveData.GetString("lastChangeStageTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
        var lastLoginTime = DateTime.Parse(lastLoginTimeString, CultureInfo.InvariantCulture);
        DateTime now = DateTime.Now;
        TimeSpan timeToChange = now - lastLoginTime;
        // Goes negative once the window has passed, for example 200 minutes elapsed gives -20
        // minutes.
        return TimeSpan.FromHours(maxTimeLoginBonus) - timeToChange;
    }

    public void SaveGetCoinAdTime()
    {
        var now = DateTime.Now;
        string nowString = now.ToString(CultureInfo.InvariantCulture);
        SaveData.SetString("lastGetCoinTime", nowString);
    }

    public TimeSpan GetTimeToGetCoinAd()
    {
        // The default of three hours ago makes a first request return 60 - 180 = -120 minutes, so
        // the advert counts as already due.
        string lastLoginTimeString = SaveData.GetString("lastGetCoinTime", (DateTime.Now - TimeSpan.FromHours(3)).ToString(CultureInfo.InvariantCulture));
        var lastLoginTime = DateTime.Parse(lastLoginTimeString, CultureInfo.InvariantCulture);
        DateTime now = DateTime.Now;
        TimeSpan timeToGetCoinAd = now - lastLoginTime;
        return TimeSpan.FromMinutes(60) - timeToGetCoinAd;
    }

    public bool CheckToChangeStage()
    {
        // Zero or negative remaining time means the window has passed.
        if (GetTimeToNexchange().TotalMinutes <= 0d)
            return true;
        else
            return false;
    }
}
