using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

/// <summary>
/// Keeps a row of building instances, chosen from the ids in queue and cycled, as children of this
/// object. It recycles the front building as the player passes it, applies jump and gravity motion
/// per child, and releases spawn animations on beat boundaries.
/// </summary>
public class BuildingController : MonoBehaviour
{
    public PlayersManager playersManager;

    GameObject player;
    public GameObject roads;
    public Dictionary<string, GameObject> preBuildingDic;
    List<string> queue = new List<string>();    //ids of the buildings to show

    float margin = 1f;
    float buildingsLength;
    float nextPlayerPosZForBuilding;
    /// <summary>
    /// Queue index of the front building in the row, so a rebuild after AddBuilding or TakeBuilding
    /// starts from the same id; wraps to 0 at queue.Count.
    /// </summary>
    int topQueueIndexNum;
    float posZ;
    int queueIndex; //next building index
    float lastSizeZ;    //length of the last added building
    /// <summary>
    /// Z the rebuilt row starts from; InstantiateBuildings places the first building's center here,
    /// and each recycle advances it by the next building's length plus margin.
    /// </summary>
    float firstPosZ;
    float gravity = 98f;
    /// <summary>
    /// Vertical velocity per child, matched to the child's sibling index; children whose index is
    /// past its end are not moved.
    /// </summary>
    List<Vector3> moveDirections;
    public Subject<string> OnIncreaseBuilding = new Subject<string>();
    public Subject<string> OnDecreaseBuilding = new Subject<string>();

    /// <summary>
    /// Buildings waiting for the next 8-beat boundary, where DelayInstantiate sets their Idle
    /// trigger.
    /// </summary>
    List<GameObject> animatePreparedList;
    float landPosy;
    bool isEarlyAnimate = false;

    int hashJump = Animator.StringToHash("Jump");
    int hashInstantiate = Animator.StringToHash("Instantiate");
    int hashDestroy = Animator.StringToHash("Destroy");
    int hashIdle = Animator.StringToHash("Idle");

    // Start is called before the first frame update
    void Start()
    {
        player = playersManager.GetPlayer();

        playersManager.playerChanged
            .Subscribe(go =>
            {
                player = go;
            });

        moveDirections = new List<Vector3>();
        animatePreparedList = new List<GameObject>();

        OnIncreaseBuilding
            .Subscribe(id =>
            {
                AddBuilding(id);
            });
        OnDecreaseBuilding
            .Subscribe(id => {
                TakeBuilding(id);
            });

        // Row length is one road piece's depth times the road child count minus 4, e.g. 10 pieces
        // of depth 20 give 120.
        buildingsLength = GetBoundsOfGameObject(roads).size.z * (roads.transform.childCount - 4);
        float firstSizeZ = GetBoundsOfGameObject(transform.GetChild(0).gameObject).size.z + margin;
        nextPlayerPosZForBuilding = player.transform.position.z + firstSizeZ;
        // The row starts half its length plus one road piece behind this object's origin.
        posZ = -(buildingsLength / 2f) - GetBoundsOfGameObject(roads).size.z;
        firstPosZ = posZ;

        var everyUpdate = Observable.EveryUpdate();
        // Recycle step: runs when the player passes the threshold, at least one id is queued and
        // more than one building exists.
        everyUpdate
            .Where(_ => nextPlayerPosZForBuilding < player.transform.position.z)
            .Where(_ => queue.Count() > 0 && transform.childCount > 1)
            .Subscribe(_ =>
            {
                // Center-to-center spacing is half of each building plus margin, e.g. last depth
                // 10, next depth 6, margin 1 move posZ by 5 + 3 + 1 = 9.
                posZ += lastSizeZ / 2f + GetBoundsOfGameObject(preBuildingDic[queue[queueIndex]]).size.z / 2f + margin;
                GameObject obj = Instantiate(preBuildingDic[queue[queueIndex]], new Vector3(preBuildingDic[queue[queueIndex]].transform.position.x, preBuildingDic[queue[queueIndex]].transform.position.y, posZ), preBuildingDic[queue[queueIndex]].transform.rotation, transform);
                lastSizeZ = GetBoundsOfGameObject(obj).size.z;
                obj.GetComponent<BuildingData>().id = queue[queueIndex];

                // Animation runs at normal speed at 120 BPM and scales with tempo, e.g. 150 BPM
                // gives 1.25.
                obj.GetComponent<Animator>().speed = GameManager.BPM / 120f;
                animatePreparedList.Add(obj);

                queueIndex++;
                if (queueIndex == queue.Count())
                {
                    queueIndex = 0;
                }

                // Child 1 is the next front building; child 0 is still a child here because
                // Destroy only takes effect at the end of the frame.
                firstSizeZ = GetBoundsOfGameObject(transform.GetChild(1).gameObject).size.z + margin;
                firstPosZ += firstSizeZ;
                nextPlayerPosZForBuilding += firstSizeZ;

                Destroy(transform.GetChild(0).gameObject);
                // Appending a zero and dropping the first entry keeps velocities matched to
                // children after the front one is removed.
                moveDirections.Add(Vector3.zero);
                moveDirections.RemoveAt(0);

                topQueueIndexNum++;
                if (topQueueIndexNum >= queue.Count())
                {
                    topQueueIndexNum = 0;
                }
            })
            .AddTo(gameObject);

        everyUpdate
            .Subscribe(_ =>
            {
                // Each frame, moves children by their velocity, pulls airborne ones down by
                // gravity, and snaps the rest to the stage's landing height.
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (moveDirections.Count() > i)
                    {
                        transform.GetChild(i).Translate(moveDirections[i] * Time.deltaTime);
                        if (transform.GetChild(i).transform.position.y > landPosy)
                        {
                            moveDirections[i] = moveDirections[i] - (Vector3.up * gravity * Time.deltaTime);
                        }
                        else
                        {
                            transform.GetChild(i).position
                                = new Vector3(transform.GetChild(i).position.x, landPosy, transform.GetChild(i).position.z);
                        }
                    }
                }
            })
            .AddTo(gameObject);


        GameManager gameMana = Camera.main.GetComponent<GameManager>();
        // Fires on every eighth beat except beat 0, and only when buildings are waiting.
        gameMana.BeatCounter.Where(n => n != 0 && n % 8 == 0 && animatePreparedList.Count() > 0).Subscribe(n =>
        {
            for (int i = 0; i < animatePreparedList.Count(); i++)
            {
                StartCoroutine(DelayInstantiate(animatePreparedList[i]));
            }
            animatePreparedList.Clear();
        });
    }

    IEnumerator DelayInstantiate(GameObject addedObject)
    {
        // Successive calls alternate between five sixteenth-beats and one, starting with five
        // because isEarlyAnimate starts false.
        float delay = isEarlyAnimate
          ? GameManager.TimePer16Beat
          : GameManager.TimePer16Beat * 5;
        isEarlyAnimate = !isEarlyAnimate;
        yield return new WaitForSeconds(delay);
        // The building may have been destroyed during the wait; Unity's null comparison catches
        // that.
        if (addedObject != null)
        {
            addedObject.GetComponent<Animator>().SetTrigger(hashIdle);
        }
    }

    /// <summary>
    /// Call when stage selected.
    /// </summary>
    public void SetBuildings()
    {
        preBuildingDic = Camera.main.GetComponent<ResourceManager>().GetPreBuildingDictionary();
        // Queue is rebuilt from the dictionary keys whose saved data marks them shown, in the
        // dictionary's enumeration order.
        queue.Clear();
        foreach (string key in preBuildingDic.Keys)
        {
            if (SaveData.GetClass<ListItemData>(key, new ListItemData()).isShowingBuilding)
                queue.Add(key);
        }
        topQueueIndexNum = 0;

        // Old children are removed only at the end of the frame, so they coexist with the new row
        // for that frame.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
        moveDirections.Clear();
        InstantiateBuildings();

        // Landing height depends on the saved stage index; any index other than 0 to 2 keeps the
        // previous value.
        if (SaveData.GetInt("stageIndex") == 0)
        {
            landPosy = 0;
        }
        else if (SaveData.GetInt("stageIndex") == 1)
        {
            landPosy = 1.1f;
        }
        else if (SaveData.GetInt("stageIndex") == 2)
        {
            landPosy = 0.2f;
        }
    }


    /// <summary>
    /// Uses the world-space bounds of the first MeshRenderer in the object or its children.
    /// </summary>
    Bounds GetBoundsOfGameObject(GameObject gO)
    {
        MeshRenderer meshRenderer = gO.GetComponentInChildren<MeshRenderer>();
        return meshRenderer.bounds;
    }

    void AddBuilding(string id)
    {
        DestroyBuildings();
        queue.Add(id);
        InstantiateBuildings();
    }

    void TakeBuilding(string id)
    {
        DestroyBuildings();
        // Index is read before removal so the front index can be shifted, e.g. queue a,b,c with
        // front 2, removing b moves front to 1, still c.
        int removedIndex = queue.IndexOf(id);
        queue.Remove(id);
        if (topQueueIndexNum >= removedIndex && topQueueIndexNum != 0)
            topQueueIndexNum--;
        InstantiateBuildings();
    }

    void DestroyBuildings()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject removedObj = transform.GetChild(i).gameObject;
            // Plays the destroy animation and removes the object 0.2 s later so the animation can
            // show.
            removedObj.GetComponent<Animator>().SetTrigger(hashDestroy);
            Destroy(removedObj, 0.2f);
        }
        moveDirections.Clear();
    }

    /// <summary>
    /// Places buildings from the front index onward, wrapping around the queue, until their depths
    /// plus margins reach the row length, so short queues repeat ids.
    /// </summary>
    void InstantiateBuildings()
    {
        if (queue.Count() > 0)
        {
            int i = 0;
            float posZSum = 0f;
            float lengthAddedObstacle = 0f;

            queueIndex = topQueueIndexNum;
            // Because lastSizeZ is 0, the first step of the loop adds back exactly this offset,
            // putting the first building's center at firstPosZ.
            posZ = firstPosZ - GetBoundsOfGameObject(preBuildingDic[queue[queueIndex]]).size.z / 2f - margin;
            lastSizeZ = 0;

            while (posZSum < buildingsLength)
            {
                posZ += lastSizeZ / 2f + GetBoundsOfGameObject(preBuildingDic[queue[queueIndex]]).size.z / 2f + margin;
                GameObject obj = Instantiate(preBuildingDic[queue[queueIndex]], new Vector3(preBuildingDic[queue[queueIndex]].transform.position.x, preBuildingDic[queue[queueIndex]].transform.position.y, posZ), preBuildingDic[queue[queueIndex]].transform.rotation, transform);
                obj.GetComponent<BuildingData>().id = queue[queueIndex];

                lastSizeZ = GetBoundsOfGameObject(obj).size.z;
                lengthAddedObstacle = lastSizeZ + margin;
                posZSum += lengthAddedObstacle;
                // Starting at zero scale lets the Instantiate animation grow each building in.
                obj.transform.localScale = Vector3.zero;
                obj.GetComponent<Animator>().SetTrigger(hashInstantiate);
                obj.GetComponent<Animator>().speed = GameManager.BPM / 120f;
                animatePreparedList.Add(obj);

                moveDirections.Add(Vector3.zero);

                i++;
                queueIndex++;
                if (queueIndex == queue.Count())
                {
                    queueIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// Building GameObject list for animation.
    /// </summary>
    public Dictionary<string, GameObject> GetBuildingDictionary()
    {
        return preBuildingDic;
    }

    public void Jump()
    {
        // Only children with a velocity entry get a jump.
        for (int i = 0; i < transform.childCount; i++)
        {
            if (moveDirections.Count() > i)
            {
                JumpOne(transform.GetChild(i).gameObject, i);
            }
        }
    }

    public void JumpOne(GameObject go, int i)
    {
        if (i < moveDirections.Count())
        {
            // Upward speed is 14 minus half this object's height, times a random 1 to 1.4, e.g. at
            // height 0 between 14 and 19.6; gravity in the update loop brings it down.
            moveDirections[i] = Vector3.up * (14f - transform.position.y / 2) * UnityEngine.Random.Range(1f, 1.4f);
        }
        go.GetComponent<Animator>().speed = GameManager.BPM / 120f;
        go.GetComponent<Animator>().SetTrigger(hashJump);
    }
}
