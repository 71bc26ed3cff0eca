/*
 * Sends scores to Google Play Games leaderboards. The difficulty index picks a board from two
 * parallel arrays, one for member counts and one for total points. Scores are sent only when the
 * user is signed in, and ShowLeaderBoard signs in first and opens the leaderboard UI only on
 * success.
 */
using GooglePlayGames;
using UnityEngine;

// ランキング。難易度ごとにメンバー数と合計点のボード
public class LeaderBoard
{
    /// <summary>
    /// The difficulty must be 0 to 3, or the array lookup throws.
    /// </summary>
    static readonly string[] memberBoards = { "members_easy", "members_normal", "members_hard", "members_extreme" };
    static readonly string[] totalPointBoards = { "total_easy", "total_normal", "total_hard", "total_extreme" };

    public LeaderBoard()
    {
        PlayGamesPlatform.Activate();
    }

    public void SendScore(int memberNum, int difficulty)
    {
        Report(memberNum, memberBoards[difficulty]);
    }

    public void SendTotalPoint(int totalPoint, int difficulty)
    {
        Report(totalPoint, totalPointBoards[difficulty]);
    }

    public void ShowLeaderBoard()
    {
        Social.localUser.Authenticate(success => {
            if (success)
            {
                Social.ShowLeaderboardUI();
            }
        });
    }

    // サインインしている時だけ送る
    void Report(long score, string board)
    {
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(score, board, reported => Debug.Log("leaderboard " + board + ": " + reported));
        }
    }
}
