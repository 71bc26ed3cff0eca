/*
 * Builds and maintains a formation of animal objects that trail the current player, and spawns
 * enemies that can later join that formation. Start caches the prefab dictionary, builds a fixed
 * grid of slot offsets and drives every child's per-frame movement. Members enter through
 * ShowMember, OnIncreaseMember or AddEnemyToMember, and leave through OnDecreaseMember or Breakup.
 * Those paths share the usedPosNums slot reservations and the permanent and temporary lists. Each
 * removal schedules ChangeOrder, which re-packs the remaining permanent members into the lowest
 * free slots a second later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class MemberController : MonoBehaviour
{
    public PlayersManager playersManager;
    GameObject player;

    public GameObject appearLineFX;
    public GameObject disappearLineFX;
    public GameObject enemyDisappearFX;
    public GameObject paperShowerOwnedAnimal;

    /// <summary>
    /// Prefab lookup by animal id, used for both members and enemies; an id missing from it makes
    /// the indexer throw KeyNotFoundException.
    /// </summary>
    Dictionary<string, GameObject> preMemberDic;

    /// <summary>
    /// Slot offsets relative to the player, filled in Start as 200 rows of rowNum (6) lanes.
    /// </summary>
    Vector3[] memberPos = new Vector3[1200];
    public Subject<string> OnIncreaseMember { get; private set; }
    public Subject<string> OnDecreaseMember { get; private set; }

    public HUDController hudController;
    public MemberBoxController memberBoxController;

    /// <summary>
    /// Slot indexes currently reserved; a large animal reserves two or four entries, but removal
    /// takes out only its own posNum until ChangeOrder rebuilds the list.
    /// </summary>
    List<int> usedPosNums = new List<int>();
    int rowNum = 6;
    /// <summary>
    /// Set while DelayDestroy runs, so FirstMember waits for a breakup to finish before spawning.
    /// </summary>
    bool isDestroying = false;

    List<GameObject> permanentMember = new List<GameObject>();
    List<GameObject> temporaryMember = new List<GameObject>();

    string[] memberIds;

    /// <summary>
    /// AddEnemyToMember treats the formation as full once the child count exceeds this.
    /// </summary>
    int MAX_MEMBER_BATTLE = 50;

    void Start()
    {
        player = playersManager.GetPlayer();
        // Later position calculations read the player's z, so the reference is kept current when
        // the player object changes.
        playersManager.playerChanged
            .Subscribe(go =>
                player = go
            ).AddTo(this);

        memberIds = Camera.main.GetComponent<ResourceManager>().GetIdMembers();
        preMemberDic = Camera.main.GetComponent<ResourceManager>().GetPreMemberDictionary();

        OnIncreaseMember = new Subject<string>();
        OnDecreaseMember = new Subject<string>();

        OnIncreaseMember
            .Subscribe(id =>
                InstantiateMember(id)
            );

        OnDecreaseMember
            .Subscribe(id =>
                DestroyMember(id, true)
            );

        // Destroy is deferred to the end of the frame, so childCount stays stable while this loop
        // clears leftover children.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        // Even slots go right and odd slots go left, widening outward. Row 0 x values are 1, -1,
        // 3, -3, 5, -5. Each row sits 4 units further back, so slot 7 is (-1, 0.1, 4).
        var count = 0;
        for (int i = 0; i < 200; i++)
        {
            for (int j = 0; j < rowNum; j++)
            {
                float x = count % 2 == 0 ? 1 : -1;
                float posX = Mathf.Ceil((count % rowNum) / 2f) * x * 2 + 1;
                float posZ = Mathf.Floor(count / rowNum) * 4;
                memberPos[count] = new Vector3(posX, 0.1f, posZ);
                count++;

            }
        }

        // Every child, enemies included since they are parented here too, must carry an
        // AnimalController or this per-frame loop throws.
        Observable.EveryUpdate()
            .Subscribe(_ =>
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    transform.GetChild(i).GetComponent<AnimalController>().UpdatePosition();
                }
            }
            )
            .AddTo(this);
    }

    /// <summary>
    /// Expands each saved member id by its showedNum count into one shuffled spawn list.
    /// </summary>
    public void ShowMember()
    {
        List<string> ids = new List<string>();
        for (int i = 0; i < memberIds.Length; i++)
        {
            var listItem = SaveData.GetClass<ListItemData>(memberIds[i], new ListItemData());
            var num = listItem.showedNum;
            for (int n = 0; n < num; n++)
            {
                // Random.Range with int arguments excludes the maximum, so the first id goes to
                // index 0 and each later id lands before an existing entry.
                ids.Insert(UnityEngine.Random.Range(0, ids.Count()), memberIds[i]);
            }

        }
        StartCoroutine(FirstMember(ids));
    }


    IEnumerator FirstMember(List<string> ids)
    {

        while (isDestroying)
        {
            yield return null;
        }

        for (int i = 0; i < ids.Count; i++)
        {
            InstantiateMember(ids[i]);
            // Spawns one member per frame rather than all at once.
            yield return null;
        }
    }

    void InstantiateMember(string id)
    {
        // The slot must be reserved before the position is computed, because the position is
        // derived from that slot.
        var posNum = DetectPosNum(preMemberDic[id], false);
        Vector3 loc = DetectPositon(preMemberDic[id], posNum, 0);

        GameObject go = Instantiate(preMemberDic[id], loc, Quaternion.identity, transform);
        go.GetComponent<AnimalController>().ManualStart();
        go.GetComponent<AnimalController>().posNum = posNum;
        go.GetComponent<AnimalController>().id = id;
        go.GetComponent<AnimalController>().Appear();

        var fx = Instantiate(appearLineFX, go.transform.position, Quaternion.identity);
        Destroy(fx, 1);

        // The counter shown in the member box moves in step with every add and every removal.
        memberBoxController.showedMemberNum.Value++;
        permanentMember.Add(go);
    }

    public GameObject InstantiateEnemy(string id, Vector3 pos, bool isBoss)
    {
        // Enemies appear ahead of the given position, 16 units for a boss and 4 otherwise, and a
        // boss is doubled in scale.
        float z = isBoss ? 16 : 4;
        GameObject go = Instantiate(preMemberDic[id], pos + Vector3.forward * z, Quaternion.identity, transform);

        float scale = isBoss ? 2f : 1f;
        go.transform.localScale = Vector3.one * scale;

        go.GetComponent<AnimalController>().ManualStart();
        go.GetComponent<AnimalController>().id = id;
        go.GetComponent<AnimalController>().baseSize = scale;

        go.GetComponent<AnimalController>().isEnemy = true;
        go.GetComponent<AnimalController>().Encounter(pos, isBoss);
        return go;
    }

    /// <summary>
    /// Removes one member with the given id from the chosen list, plays its fade and effect, then
    /// schedules a reorder.
    /// </summary>
    void DestroyMember(string id, bool isPermanent)
    {
        var members = isPermanent ? permanentMember : temporaryMember;
        if (members.Count > 0)
        {
            var index = 0;
            // The loop runs backward, so the last assignment wins and the lowest matching index is
            // removed. If no member matches, index stays 0 and the first entry is removed.
            for (int i = members.Count - 1; i >= 0; i--)
            {
                if (members[i].GetComponent<AnimalController>().id == id)
                {
                    index = i;
                }
            }

            GameObject go = members[index];
            usedPosNums.Remove(go.GetComponent<AnimalController>().posNum);

            var duration = 0.5f;
            go.GetComponent<AnimalController>().Disappear(duration);
            members.RemoveAt(index);

            // Started on every removal; each run waits one second, longer than the 0.5 second
            // disappear, before re-packing.
            StartCoroutine(ChangeOrder());

            var fx = Instantiate(disappearLineFX, go.transform.position, Quaternion.identity);
            Destroy(fx, 1);

            memberBoxController.showedMemberNum.Value--;
        }
    }

    public void DestroyEnemy(GameObject enemy)
    {
        if (enemy != null)
        {
            enemy.GetComponent<AnimalController>().FailAction();
            var go = Instantiate(enemyDisappearFX, enemy.transform.position + Vector3.up * 0.5f, Quaternion.identity);
            Destroy(go, 1);
        }
    }

    public void AddEnemyToMember(GameObject enemy, bool isTemporary)
    {
        // A full formation gets the first unreserved slot without reserving it, and the enemy
        // always goes into the permanent list.
        bool isFull = transform.childCount > MAX_MEMBER_BATTLE;
        enemy.GetComponent<AnimalController>().isEnemy = false;
        var posNum = DetectPosNum(enemy, isFull);
        enemy.GetComponent<AnimalController>().posNum = posNum;
        // Passing 2 here instead of 0 places the joining animal 4 units further forward than a
        // freshly spawned member.
        Vector3 pos = DetectPositon(enemy, posNum, 2);
        enemy.GetComponent<AnimalController>().ClearAction(pos, isFull);
        if (isTemporary && !isFull)
        {
            temporaryMember.Add(enemy);
        }
        else
        {
            permanentMember.Add(enemy);
        }
    }

    public void ShowPaperShower(Vector3 pos)
    {
        var fx = Instantiate(paperShowerOwnedAnimal, pos, Quaternion.identity);
        Destroy(fx, 4);
    }

    public void Breakup(bool isTemporary)
    {
        StartCoroutine(DelayDestroy(isTemporary));
    }

    /// <summary>
    /// Removes the front element once per frame until the chosen list is empty. Because
    /// DestroyMember finds the lowest matching index, that is exactly element 0.
    /// </summary>
    IEnumerator DelayDestroy(bool isTemporary)
    {

        isDestroying = true;

        if (isTemporary)
        {
            while (temporaryMember.Count > 0)
            {
                DestroyMember(temporaryMember[0].GetComponent<AnimalController>().id, false);
                yield return null;
            }
        }
        else
        {
            while (permanentMember.Count > 0)
            {
                DestroyMember(permanentMember[0].GetComponent<AnimalController>().id, true);
                yield return null;
            }
        }

        isDestroying = false;
    }

    /// <summary>
    /// Rebuilds reservations from scratch in permanent-list order, compacting members toward the
    /// lowest slots. Only members whose slot changed are moved.
    /// </summary>
    IEnumerator ChangeOrder()
    {
        yield return new WaitForSeconds(1);
        usedPosNums.Clear();

        for (int i = 0; i < permanentMember.Count; i++)
        {
            var newPosNum = DetectPosNum(permanentMember[i], false);
            if (permanentMember[i].GetComponent<AnimalController>().posNum != newPosNum)
            {

                Vector3 pos = DetectPositon(permanentMember[i], newPosNum, 2);
                permanentMember[i].GetComponent<AnimalController>().ChangePosition(pos);
                permanentMember[i].GetComponent<AnimalController>().posNum = newPosNum;
            }
        }
    }
    public void SetActiveAnimation(bool isActive)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.GetComponent<AnimalController>().isActiveAnimation.Value = isActive;
        }
    }

    /// <summary>
    /// Mutes only the temporary members, skipping any without an AnimalController.
    /// </summary>
    public void SetAllVolume()
    {
        for (int i = 0; i < temporaryMember.Count(); i++)
        {
            if (temporaryMember[i].GetComponent<AnimalController>() != null)
            {              
                temporaryMember[i].GetComponent<AnimalController>().SetVolume(0);
            }
        }
    }

    /// <summary>
    /// Returns the slot index for an animal and, except in the full case, records every slot it
    /// occupies in usedPosNums.
    /// </summary>
    int DetectPosNum(GameObject go, bool isfull)
    {
        var posNum = 0;

        if (isfull)
        {
            int i = 0;
            while (usedPosNums.Contains(i))
            {
                i++;
            }
            posNum = i;
        }
        else
        {
            var id = go.GetComponent<AnimalController>().id;
            if (id == "Giraffe" || id == "Elephant" || id == "Trex")
            {
                var i = 0;
                // Giraffe, Elephant and Trex take a 2×2 block: i and i+2 on the same side, plus
                // the same two lanes one row back. Lanes 4 and 5 are excluded so i+2 stays in the
                // row. For an empty grid i=0, which reserves 0, 2, 6 and 8.
                while (usedPosNums.Contains(i) || usedPosNums.Contains(i + 2) || usedPosNums.Contains(i + rowNum) || usedPosNums.Contains(i + rowNum + 2) || i % rowNum == rowNum - 2 || i % rowNum == rowNum - 1)
                {
                    i++;
                }
                posNum = i;
                usedPosNums.Add(posNum);
                usedPosNums.Add(posNum + 2);
                usedPosNums.Add(posNum + rowNum);
                usedPosNums.Add(posNum + rowNum + 2);
            }
            else if (id == "Peacock")
            {
                var i = 0;
                // Peacock takes two adjacent lanes on one side of a single row.
                while (usedPosNums.Contains(i) || usedPosNums.Contains(i + 2) || i % rowNum == rowNum - 2 || i % rowNum == rowNum - 1)
                {
                    i++;
                }
                posNum = i;
                usedPosNums.Add(posNum);
                usedPosNums.Add(posNum + 2);
            }
            else if (id == "Crocodile")
            {
                var i = 0;
                // Crocodile takes the same lane in two consecutive rows.
                while (usedPosNums.Contains(i) || usedPosNums.Contains(i + rowNum))
                {
                    i++;
                }
                posNum = i;
                usedPosNums.Add(posNum);
                usedPosNums.Add(posNum + rowNum);
            }
            else
            {
                var i = 0;
                while (usedPosNums.Contains(i))
                {
                    i++;
                }
                posNum = i;
                usedPosNums.Add(posNum);
            }
        }
        return posNum;
    }

    /// <summary>
    /// Converts a slot to a world position behind the player. duration only shifts z forward by
    /// twice its value.
    /// </summary>
    Vector3 DetectPositon(GameObject go, int posNum, float duration)
    {
        Vector3 pos;
        var id = go.GetComponent<AnimalController>().id;
        if (id == "Giraffe" || id == "Elephant" || id == "Trex")
        {
            // The z value is player z minus the slot depth, minus 3, plus duration×2. With player
            // z 100, slot 7 and duration 0, that gives 100-4-3 = 93.
            pos = new Vector3(memberPos[posNum].x, 0.1f, player.transform.position.z - memberPos[posNum].z - 3 + duration * 2);
            // Shifting x by one unit outward centres a two-lane animal between lanes 1 and 3 (x=2)
            // or -1 and -3 (x=-2).
            if (posNum % 2 == 1)
            {
                pos = pos + Vector3.left;
            }
            else
            {
                pos = pos + Vector3.right;
            }
            // Stepping back 2 units, half the row spacing, centres the animal between the two rows
            // it occupies.
            pos = pos + Vector3.back * 2;

        }
        else if (id == "Peacock")
        {
            pos = new Vector3(memberPos[posNum].x, 0.1f, player.transform.position.z - memberPos[posNum].z - 3 + duration * 2);
            if (posNum % 2 == 1)
            {
                pos = pos + Vector3.left;
            }
            else
            {
                pos = pos + Vector3.right;
            }
        }
        else if (id == "Crocodile")
        {
            pos = new Vector3(memberPos[posNum].x, 0.1f, player.transform.position.z - memberPos[posNum].z - 3 + duration * 2);
            pos = pos + Vector3.back * 2;
        }
        else
        {
            pos = new Vector3(memberPos[posNum].x, 0.1f, player.transform.position.z - memberPos[posNum].z - 3 + duration * 2);
        }
        return pos;
    }

    public void ResetRotation()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).GetComponent<AnimalController>().ResetRotation();
        }
    }

}
