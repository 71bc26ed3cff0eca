/*
 * Keeps each road in roads scrolling without end by moving its front tile ahead once the current
 * player passes a threshold, and keeps roadCover centred on the player. The player is read once
 * from playersManager and then replaced whenever playerChanged fires. SetRoad shows one road and
 * sizes the cover for that stage, and FlashRoad fades the cover from translucent white to clear.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;

public class LandscapeController : MonoBehaviour
{
    public GameObject[] roads;
    public GameObject roadCover;
    public PlayersManager playersManager;

    private GameObject player;

    private Color defRoadColor;

    private Sequence seq;

    /// <summary>
    /// Per road, the player z that triggers the next tile move; the arrays hold three entries, so
    /// roads can have at most three.
    /// </summary>
    private float[] nextPlayerPosZForRoad = new float[3];
    /// <summary>
    /// Per road, the rounded z size of its front tile, measured from the first MeshRenderer found
    /// under that tile.
    /// </summary>
    private float[] roadTileLength = new float[3];

    private float roadStuffLength = 32;
    private float[] nextPlayerPosZForRoadStuff = new float[3];

    // Start is called before the first frame update
    void Start()
    {
        defRoadColor = new Color(1, 1, 1, 0.2f);
        seq = DOTween.Sequence();

        player = playersManager.GetPlayer();

        playersManager.playerChanged.Subscribe(
            go =>
            {
                player = go;
            }
        );

        for (int i = 0; i < roads.Length; i++)
        {
            roads[i].SetActive(true);
            // All roads are activated here so their tiles can be measured; SetRoad later hides all
            // but one.
            roadTileLength[i] = Mathf.Round(GetBoundsOfGameObject(roads[i].transform.GetChild(0).gameObject).size.z);

            nextPlayerPosZForRoad[i] = player.transform.position.z + roadTileLength[i];
            nextPlayerPosZForRoadStuff[i] = player.transform.position.z + roadStuffLength;
        }

        Observable
            .EveryUpdate()
            .Subscribe(
                _ =>
                {
                    for (int i = 0; i < roads.Length; i++)
                    {
                        if (nextPlayerPosZForRoad[i] < player.transform.position.z)
                        {
                            // Destroy is deferred until the end of the frame, so child 0 stays the
                            // old front tile and child 1 the next tile for the rest of this step.
                            GameObject instance = roads[i].transform.GetChild(0).gameObject;
                            // The copy goes one tile past the last one: with length 10 and three
                            // tiles at z 0, 10 and 20, it lands at 0 + 10 × 3 = 30.
                            GameObject temp = Instantiate(
                                instance,
                                instance.transform.position + Vector3.forward * roadTileLength[i] * roads[i].transform.childCount,
                                Quaternion.identity
                            );
                            temp.transform.parent = roads[i].transform;

                            // The threshold then advances by the length of the tile that is
                            // becoming the new front.
                            roadTileLength[i] = Mathf.Round(GetBoundsOfGameObject(roads[i].transform.GetChild(1).gameObject).size.z);

                            nextPlayerPosZForRoad[i] += roadTileLength[i];

                            Destroy(instance);
                        }

                        roadCover.transform.position = new Vector3(0, 0.01f, player.transform.position.z);
                    }
                }
            )
            .AddTo(gameObject);
    }

    /// <summary>
    /// Hides every road, sets the cover's width for stages 0 to 2, and shows only
    /// roads[stageIndex]; other indices keep the current cover scale, and an index outside roads
    /// throws.
    /// </summary>
    public void SetRoad(int stageIndex)
    {
        for (int i = 0; i < roads.Length; i++)
        {
            roads[i].SetActive(false);
        }

        if (stageIndex == 0)
        {
            roadCover.transform.localScale = new Vector3(9.5f, 100f, 1);
        }
        else if (stageIndex == 1)
        {
            roadCover.transform.localScale = new Vector3(13f, 100f, 1);
        }
        else if (stageIndex == 2)
        {
            roadCover.transform.localScale = new Vector3(11f, 100f, 1);
        }

        roads[stageIndex].SetActive(true);
    }

    /// <summary>
    /// Returns the world-space bounds of the first MeshRenderer on the object or its children; with
    /// none present, reading bounds throws.
    /// </summary>
    Bounds GetBoundsOfGameObject(GameObject gO)
    {
        MeshRenderer mR = gO.GetComponentInChildren<MeshRenderer>();
        return mR.bounds;
    }

    public void FlashRoad()
    {
        // Starting from the default colour makes each flash begin at 0.2 alpha, even when called
        // during an earlier fade.
        roadCover.GetComponent<SpriteRenderer>().color = defRoadColor;

        seq.Kill();
        seq.Append(
            DOTween.To(() => roadCover.GetComponent<SpriteRenderer>().color, c => roadCover.GetComponent<SpriteRenderer>().color = c, Color.clear, GameManager.TimePer16Beat * 2)
                .SetEase(Ease.Linear)
        );
    }
}
