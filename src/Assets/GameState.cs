// ゲームの状態
public enum GameState
{
    Stop,
    Idle,
    Battle,
}
