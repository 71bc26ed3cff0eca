/*
 * Spawns, moves and retires the mole-hole markers placed ahead of the player along Z for upcoming
 * beats, and spawns tulip props beside the path. Beat markers and coin markers live in two
 * dictionaries keyed by beat counter. The Show methods add entries. The success, fail, ignore and
 * bulk-destroy paths play a MoleController animation, schedule the object's destruction and drop
 * the entry, so later lookups for that counter find nothing. Z positions are a beat offset times
 * GameManager.TimePer16Beat times WalkSpeed, and the prefab choice depends on the saved
 * "difficulty" value and the beat number.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using DG.Tweening;

public class MarkerController : MonoBehaviour
{
    [SerializeField] public GameObject markerDown;
    [SerializeField] public GameObject markerUp;
    [SerializeField] public GameObject markerTurn;
    [SerializeField] public GameObject markerCoin;
    [SerializeField] public GameObject markerTap;

    [SerializeField] public GameObject tulipDown;
    [SerializeField] public GameObject tulipUp;
    [SerializeField] public GameObject tulipTurn;
    [SerializeField] public GameObject tulipTap;

    [SerializeField] public GameObject iconBottom;

    /// <summary>
    /// Coin markers by beat counter; MoveMarker repositions every entry on each call.
    /// </summary>
    private Dictionary<int, GameObject> coinMarkerDictionary = new Dictionary<int, GameObject>();
    /// <summary>
    /// Beat markers by beat counter; only the first marker spawned for a counter is recorded.
    /// </summary>
    private Dictionary<int, GameObject> beatMarkerDictionary = new Dictionary<int, GameObject>();

    public void ShowMarker(int beatNum, float playerPositionZ, int beatIndex, int beatLength, int beatCounter)
    {
        // Parity of beatIndex sets a slight x stagger (even -1, odd -0.9), and the same parity is
        // passed to PlayShow as isOnbeat.
        float x = beatIndex % 2 == 0 ? -1f : -0.9f;
        // Distance ahead in sixteenth beats: beatIndex 2 with beatLength 4 puts the marker 6 ×
        // TimePer16Beat × WalkSpeed past the player.
        Vector3 pos = new Vector3(x, 0, playerPositionZ + (beatIndex + beatLength) * GameManager.TimePer16Beat * GameManager.WalkSpeed.Value);
        // A beatNum of 5 takes the coin-marker path instead.
        if (beatNum != 5)
        {


            GameObject markerToInstanciate = markerTap;
            // Difficulty 0 always uses the tap prefab; otherwise 2 is down, 8 is up, 4 or 6 is
            // turn, and anything else stays tap.
            if (SaveData.GetInt("difficulty", 1) != 0)
            {
                if (beatNum == 2)
                {
                    markerToInstanciate = markerDown;
                }
                else if (beatNum == 8)
                {
                    markerToInstanciate = markerUp;
                }
                else if (beatNum == 4 || beatNum == 6)
                {
                    markerToInstanciate = markerTurn;
                }
            }
            GameObject marker = Instantiate(markerToInstanciate, pos, Quaternion.identity);
            marker.GetComponent<MoleController>().PlayShow((beatIndex % 2 == 0));
            marker.transform.parent = transform;
            // A marker whose counter is already present is still created and parented but not
            // stored, so none of the dictionary-based methods reach it.
            if (!beatMarkerDictionary.ContainsKey(beatCounter))
            {
                beatMarkerDictionary.Add(beatCounter, marker);
            }
        }
        else
        {
            // Unlike beat markers, a duplicate coin counter skips creation entirely.
            if (!coinMarkerDictionary.ContainsKey(beatCounter))
            {                
                // InstantiateMarker makes the coin grow in from a flat scale.
                GameObject marker = InstantiateMarker(markerCoin, pos, Quaternion.identity);
                marker.GetComponent<MoleController>().PlayShow((beatIndex % 2 == 0));
                marker.transform.parent = transform;
                coinMarkerDictionary.Add(beatCounter, marker);
            }
        }
    }

    public void MoveMarker(float playerPositionZ, int currentBeatCounter)
    {
        foreach (var marker in coinMarkerDictionary)
        {
            var dif = marker.Key - currentBeatCounter;
            // Keys at or behind the current counter wrap one loop ahead: with BeatOfBGMLength 64,
            // key 3 at counter 60 gives -57 + 64 = 7, and a key equal to the counter gives 64.
            if (dif <= 0)
            {
                dif = dif + GameManager.BeatOfBGMLength;
            }

            // Coins sit further left than beat markers, and here parity comes from the key rather
            // than beatIndex.
            var x = marker.Key % 2 == 0 ? -2f : -1.9f;
            Vector3 pos = new Vector3(x, 0, playerPositionZ + dif * GameManager.TimePer16Beat * GameManager.WalkSpeed.Value);
            // Tweened over 0.2 s, so repeated calls glide rather than jump.
            marker.Value.transform.DOMove(pos, 0.2f);
        }
    }

    public void PrepareAction(int beatIndex)
    {
        if (beatMarkerDictionary.ContainsKey(beatIndex))
        {
            beatMarkerDictionary[beatIndex].GetComponent<MoleController>().PlayPrepare();
        }
    }

    public void DestroyMarkers(float delayTime = 0)
    {
        // Values are copied to a list because the dictionary is cleared right away while the
        // coroutine destroys them later.
        List<GameObject> markers = new List<GameObject>();
        foreach (var marker in beatMarkerDictionary.Values)
        {
            markers.Add(marker);
        }
        StartCoroutine(DelayDestroyMarkers(markers, delayTime));
        beatMarkerDictionary.Clear();
    }

    IEnumerator DelayDestroyMarkers(List<GameObject> markers, float delayTime)
    {
        // Optional initial wait, then markers retire one per 0.05 s in dictionary enumeration
        // order.
        yield return new WaitForSeconds(delayTime);
        for (int i = 0; i < markers.Count; i++)
        {
            yield return new WaitForSeconds(0.05f);
            markers[i].GetComponent<MoleController>().PlayIgnore();
            DestroyMarker(markers[i]);
        }
        markers.Clear();
    }

    public void DestroyCoinMarkers()
    {
        List<GameObject> markers = new List<GameObject>();
        foreach (var marker in coinMarkerDictionary.Values)
        {
            markers.Add(marker);
        }
        StartCoroutine(DelayDestroyCoinMarkers(markers));
        coinMarkerDictionary.Clear();
    }

    IEnumerator DelayDestroyCoinMarkers(List<GameObject> markers)
    {
        for (int i = 0; i < markers.Count; i++)
        {
            yield return new WaitForSeconds(0.05f);
            markers[i].GetComponent<MoleController>().PlayIgnore();
            DestroyMarker(markers[i]);
        }
        markers.Clear();
    }

    /// <summary>
    /// Returns the marker, which still exists for another 1.3 s, or null when no beat marker is
    /// stored for that index.
    /// </summary>
    public GameObject SuccessBeatMarker(int beatIndex)
    {
        if (beatMarkerDictionary.ContainsKey(beatIndex))
        {
            var go = beatMarkerDictionary[beatIndex];
            beatMarkerDictionary[beatIndex].GetComponent<MoleController>().PlaySuccess();
            DestroyMarker(beatMarkerDictionary[beatIndex]);

            beatMarkerDictionary.Remove(beatIndex);
            return go;
        }
        return null;
    }

    public void FailBeatMarker(int beatIndex)
    {
        if (beatMarkerDictionary.ContainsKey(beatIndex))
        {
            beatMarkerDictionary[beatIndex].GetComponent<MoleController>().PlayFail();
            DestroyMarker(beatMarkerDictionary[beatIndex]);

            beatMarkerDictionary.Remove(beatIndex);
        }
    }

    public void SuccessCoinMarker(int beatIndex)
    {
        if (coinMarkerDictionary.ContainsKey(beatIndex))
        {
            coinMarkerDictionary[beatIndex].GetComponent<MoleController>().PlaySuccess();
            DestroyMarker(coinMarkerDictionary[beatIndex]);
            coinMarkerDictionary.Remove(beatIndex);
        }
    }

    public void FailCoinMarker(int beatIndex)
    {
        // Waits four sixteenth beats before retiring; if SuccessCoinMarker or LiftIcon removed the
        // entry in that time, the delayed pass does nothing.
        StartCoroutine(DelayIgnoreCoinMarker(beatIndex));
    }

    IEnumerator DelayIgnoreCoinMarker(int beatIndex)
    {
        yield return new WaitForSeconds(GameManager.TimePer16Beat * 4);
        if (coinMarkerDictionary.ContainsKey(beatIndex))
        {
            coinMarkerDictionary[beatIndex].GetComponent<MoleController>().PlayIgnore();
            DestroyMarker(coinMarkerDictionary[beatIndex]);
            coinMarkerDictionary.Remove(beatIndex);
        }
    }

    public void LiftIcon(int beatIndex)
    {
        if (coinMarkerDictionary.ContainsKey(beatIndex))
        {
            coinMarkerDictionary[beatIndex].GetComponent<MoleController>().PlayIgnore();
            DestroyMarker(coinMarkerDictionary[beatIndex]);
            coinMarkerDictionary.Remove(beatIndex);
        }
    }


    private GameObject InstantiateMarker(GameObject preMarker, Vector3 position, Quaternion quaternion)
    {
        GameObject marker = Instantiate(preMarker, position, quaternion);
        // Starting scale (0,1,0) keeps full height but zero width and depth, which DOScale grows
        // to one over 0.5 s.
        marker.transform.localScale = Vector3.up;
        marker.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutCubic);
        return marker;
    }

    private void DestroyMarker(GameObject marker, float time = 0)
    {
        // Destruction is 1.3 s plus time after the call, so an animation triggered just before
        // keeps playing until then.
        Destroy(marker, 1.3f + time);
    }

    public void ShowTulip(float playerPosZ, int n)
    {
        GameObject tulip = tulipTap;

        if (SaveData.GetInt("difficulty", 1) != 0)
        {
            if (n == 2)
            {
                tulip = tulipDown;
            }
            else if (n == 8)
            {
                tulip = tulipUp;
            }
            else if (n == 4 || n == 6)
            {
                tulip = tulipTurn;
            }
        }

        // Tulips stand at x = 2 at the player's current Z, parented to this object.
        GameObject tulip1 = Instantiate(tulip, new Vector3(2, 0, playerPosZ), Quaternion.identity, transform);
        // Animation speed scales with tempo against 120 BPM: 150 BPM gives 1.25.
        tulip1.GetComponent<Animator>().speed = GameManager.BPM / 120f;

        // Each tulip lives for 32 sixteenth beats.
        Destroy(tulip1, GameManager.TimePer16Beat * 32);

    }
}
