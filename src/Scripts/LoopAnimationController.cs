/*
 * Keeps the scenery repeating around the player and drives the loop animations of the current
 * stage. Each entry in propertys is a stage's scenery group whose children are segments 32 units
 * long along z. When the player passes a threshold, the front segment of every group is moved to
 * the back, which gives an endless road. The active stage's LoopItemController children are hidden
 * at the start. During battle they are shown every 64 beats, with a count taken from itemLength.
 */
using UnityEngine;
using UniRx;

public class LoopAnimationController : MonoBehaviour
{
    public GameObject[] propertys;
    public PlayersManager playersManager;

    /// <summary>
    /// Replaced whenever playersManager reports a player change, so the scroll check follows the
    /// current player.
    /// </summary>
    private GameObject player;

    private ReactiveProperty<int> itemLength = new ReactiveProperty<int>(0);

    /// <summary>
    /// Starts at 0, so the first frame in which the player is past z = 0 triggers a shift.
    /// </summary>
    private float nextPlayerPosZ;
    private float itemSizeZ = 32;

    public string[] animationNameCity;
    public string[] animationNameKitchen;
    public string[] animationNamePark;

    // Start is called before the first frame update
    void Start()
    {
        player = playersManager.GetPlayer();
        playersManager.playerChanged.Subscribe(
            go =>
            {
                player = go;
            }
        );

        var gameManager = Camera.main.GetComponent<GameManager>();

        Observable.EveryUpdate()
            .Where(_ => player.transform.position.z > nextPlayerPosZ)
            .Subscribe(
                _ =>
                {
                    // The next threshold is measured from the player's current z, so one segment
                    // moves per 32 units travelled.
                    nextPlayerPosZ = player.transform.position.z + itemSizeZ;
                    InstantiateItem();
                }
            )
            .AddTo(gameObject);

        HideAnimation();

        // n % 64 == 0 fires on beats 0, 64, 128 and so on, but only during battle and after the
        // tutorial.
        gameManager.BeatCounter
            .Where(
                n => gameManager.gameState.Value == GameState.Battle &&
                n % (16 * 4) == 0 &&
                (SaveData.GetInt("isTutorialDone", defaultValue: 0) == 1)
            )
            .Subscribe(
                _ =>
                {
                    ShowAnimation();
                }
            );
    }

    void InstantiateItem()
    {
        // Every group is rotated, active or not, so each group needs at least one child or
        // GetChild(0) throws.
        for (int i = 0; i < propertys.Length; i++)
        {
            GameObject instance = propertys[i].transform.GetChild(0).gameObject;
            // The first child jumps ahead by childCount segments. For example, with children at z
            // 0, 32 and 64, it moves to 0 + 32 × 3 = 96.
            propertys[i].transform.GetChild(0).gameObject.transform.position = instance.transform.position + Vector3.forward * itemSizeZ * propertys[i].transform.childCount;
            // Moving the child to the last sibling index keeps index 0 as the rearmost segment for
            // the next shift.
            propertys[i].transform.GetChild(0).SetSiblingIndex(propertys[i].transform.childCount - 1);
        }
    }

    public void IncrementItemLength(int turnNum)
    {
        // This uses integer division. For example, if BossTime were 5, turnNum 12 would give 2.
        itemLength.Value = turnNum / BattleManager.BossTime;
    }

    public void ClearItemLength()
    {
        itemLength.Value = 0;
        HideAnimation();
    }

    public void StartAnimation()
    {
        // The stage is read from SaveData each time, defaulting to 0, and must be a valid index
        // into propertys.
        for (int i = 0; i < propertys[SaveData.GetInt("stageIndex", 0)].transform.childCount; i++)
        {
            propertys[SaveData.GetInt("stageIndex", 0)].transform.GetChild(i).GetComponent<LoopItemController>().StartAnimation();
        }
    }
    public void StopAnimation()
    {
        for (int i = 0; i < propertys[SaveData.GetInt("stageIndex", 0)].transform.childCount; i++)
        {
            propertys[SaveData.GetInt("stageIndex", 0)].transform.GetChild(i).GetComponent<LoopItemController>().StopAnimation();
        }
    }
    public void HideAnimation()
    {
        for (int i = 0; i < propertys[SaveData.GetInt("stageIndex", 0)].transform.childCount; i++)
        {
            propertys[SaveData.GetInt("stageIndex", 0)].transform.GetChild(i).GetComponent<LoopItemController>().HideAllAnimation();
        }
    }
    public void ShowAnimation()
    {
        for (int i = 0; i < propertys[SaveData.GetInt("stageIndex", 0)].transform.childCount; i++)
        {
            propertys[SaveData.GetInt("stageIndex", 0)].transform.GetChild(i).GetComponent<LoopItemController>().SetupShowingItem(itemLength.Value);
        }
    }

    public string[] GetLoopAnimationCity()
    {
        return animationNameCity;
    }

    public string[] GetLoopAnimationKitchen()
    {
        return animationNameKitchen;
    }

    public string[] GetLoopAnimationPark()
    {
        return animationNamePark;
    }

    public void ShowLoopItem(int itemIndex)
    {
        // Passes the item index on to ChallengeManager's loopAnimShownObserver.
        Camera.main.GetComponent<ChallengeManager>().loopAnimShownObserver.OnNext(itemIndex);
    }

    public void SetProperty(int stageIndex)
    {
        for (int i = 0; i < propertys.Length; i++)
        {
            propertys[i].SetActive(false);
        }
        // Only the chosen stage's group stays active. HideAnimation then acts on the group at the
        // saved stageIndex, not on this argument.
        propertys[stageIndex].SetActive(true);
        HideAnimation();
    }
}
