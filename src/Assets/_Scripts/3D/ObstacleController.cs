/*
 * Each frame, keeps a UFO, a drone and a paper-shower effect positioned relative to whichever
 * object is currently the player. The public UFO methods pass that same current player to the
 * UFOController's state changes.
 */
using UnityEngine;
using UniRx;

public class ObstacleController : MonoBehaviour
{
    [SerializeField] public GameObject ufo;
    [SerializeField] public GameObject paperShower;
    public PlayersManager playersManager;
    GameObject player;

    public ReactiveProperty<bool> IsUFOReachPlayer;
    public ReactiveProperty<bool> IsUFOOverPlayer;
    public DroneController droneController;

    void Start()
    {
        player = playersManager.GetPlayer();
        playersManager.playerChanged
            .Subscribe(go =>
                player = go
            ).AddTo(this);

        // These hold the same ReactiveProperty instances the UFOController exposes, so subscribers
        // here observe the UFO's own values.
        IsUFOReachPlayer = ufo.GetComponent<UFOController>().IsReachPlayer;
        IsUFOOverPlayer = ufo.GetComponent<UFOController>().IsOverPlayer;
        ufo.GetComponent<UFOController>().GoAway(player);

        // The shower keeps its initial height and x = 0 and follows only the player's z each
        // frame.
        var paperShowerPosY = paperShower.transform.position.y;

        Observable.EveryUpdate()
            .Subscribe(_ =>
            {
                ufo.GetComponent<UFOController>().UpdatePosition(player);
                droneController.UpdatePosition(player);
                paperShower.transform.position = new Vector3(0, paperShowerPosY, player.transform.position.z);
            }
            )
            .AddTo(this);

    }

    public void UFOIdle()
    {
        ufo.GetComponent<UFOController>().Idle(player);
    }

    public void UFOComing()
    {
        ufo.GetComponent<UFOController>().Coming();
    }

    public void UFOComingBehind()
    {
        ufo.GetComponent<UFOController>().ComingBehind(player);
    }

    public void UFOComeOver()
    {
        ufo.GetComponent<UFOController>().ComeOver(player);
    }

    public void UFOGoAway()
    {
        ufo.GetComponent<UFOController>().GoAway(player);
    }
}
