/*
 * Keeps the coin balance in a ReactiveProperty that is loaded from SaveData and written back on
 * every change. It also computes a login bonus from the elapsed time multiplied by the number of
 * members owned.
 */
using UnityEngine;
using UniRx;
using System;

public class PointManager : MonoBehaviour
{
    public TimeManager timeManager;

    public ReactiveProperty<int> CoinOwned = new ReactiveProperty<int> ();

   
    void Start ()
    {
        // The remote initialCoin setting, or 1000, applies only when no saved balance exists yet.
        int InitialAmount = RemoteSettings.GetInt ("initialCoin", 1000);
        CoinOwned.Value = SaveData.GetInt ("coinOwned", InitialAmount);

        // ReactiveProperty pushes its current value on subscribe, so the loaded balance is saved
        // once immediately.
        CoinOwned.Subscribe (n => {
            SaveData.SetInt ("coinOwned", CoinOwned.Value);
        });
    }

    public int GetLoginBonus()
    {
        TimeSpan timeDiff = GetComponent<TimeManager> ().GetTimeFromLastBonus ();
        int bonusAmount = calcLoginBonus (timeDiff);

        return bonusAmount;
    }

    public int GetSupposedLoginBonus()
    {
        // Previews the bonus as if the maximum login-bonus interval had fully elapsed.
        TimeSpan timeDiff = TimeSpan.FromHours (TimeManager.maxTimeLoginBonus);
        int bonusAmount = calcLoginBonus (timeDiff);

        return bonusAmount;
    }

    int calcLoginBonus(TimeSpan diff)
    {
        string[] arrayMembers = GetComponent<ResourceManager> ().GetIdMembers ();
        int memberSum = 0;
        // Adds up ownedNum across all member ids; a member with no saved data counts as 0.
        for (int i = 0; i < arrayMembers.Length; i++)
        {
            memberSum += SaveData.GetClass<ListItemData> (arrayMembers[i], new ListItemData ()).ownedNum;
        }

        int bonusAmount = 0;
        // Gaps of one minute or less pay nothing. For example, 60 minutes with 3 owned members
        // gives 60 * 3 / 4 = 45 coins, truncated to int.
        if (diff > TimeSpan.FromMinutes (1))
        {
            bonusAmount = (int)((diff.TotalMinutes * memberSum) / 4);
        }

        return bonusAmount;
    }
}
