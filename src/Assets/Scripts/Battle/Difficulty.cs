// 難易度。"difficulty" に 0〜3 で保存する
public enum Difficulty
{
    Easy = 0,
    Normal = 1,
    Hard = 2,
    Extreme = 3,
}
