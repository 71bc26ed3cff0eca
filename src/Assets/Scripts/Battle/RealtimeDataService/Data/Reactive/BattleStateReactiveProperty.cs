/*
 * A concrete ReactiveProperty of BattleState that can be constructed empty or with a starting
 * value.
 */
using UniRx;

public class BattleStateReactiveProperty : ReactiveProperty<BattleState>
{
    public BattleStateReactiveProperty()
    {
    }

    public BattleStateReactiveProperty(BattleState initialValue)
        : base(initialValue)
    {
    }
}
