// バトルの状態
public enum BattleState
{
    None,
    StandBy,
    Prepared,
    EnemyPlaying,
    PlayerPlaying,
    PlayerPlayed,
    Bonus,
    ShowingPopup,
    BossCleared,
    GameOver,
    Pause,
    Result,
}
