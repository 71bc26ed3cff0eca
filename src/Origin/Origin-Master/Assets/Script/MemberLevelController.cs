/*
 * Lists only members with ownedNum above zero and shows each one's level, coin rate and upgrade
 * cost from SaveData. The upgrade button takes the current cost from PointManager's CoinOwned,
 * raises the level and recomputes power and cost. Each row subscribes to CoinOwned, so its button
 * turns on or off whenever the coin count changes, and AddTo ends the subscription when the row is
 * destroyed. Start must get PointManager and the member tables before DrawList runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MemberLevelController : MonoBehaviour
{
    public GameObject preListItem;
    public GameObject listItems;
    Dictionary<string, GameObject> listDic = new Dictionary<string, GameObject>();
    PointManager pointManager;
    string[] members;
    Dictionary<string, string> memberNames;
    Dictionary<string, Sprite> memberSprites;

    void Start()
    {   
        ResourceManager rManager = Camera.main.GetComponent<ResourceManager>();
        members = rManager.GetIdMembers();
        memberNames = rManager.GetNameMemberDictionary();
        memberSprites = rManager.GetSpriteMemberDictionary();
        pointManager = Camera.main.GetComponent<PointManager>();
        DrawList();
    }

    /// <summary>
    /// The coins taken are the cost before the upgrade. CalcPowerAndCost then raises it, e.g. cost
    /// 10 and power 5 become cost 20 and power 15 after paying 10. No coin check happens here; only
    /// the button's interactable state guards it.
    /// </summary>
    void TapUpButton(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberLevelController>().id;
        ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
        data.level++;
        pointManager.CoinOwned.Value -= data.cost;
        data = CalcPowerAndCost(data);
        SaveData.SetClass<ListItemData>(id, data);
        DrawItemData(go);
    }

    public void DrawList()
    {
        for (int i = 0; i < listItems.transform.childCount; i++){
            Destroy(listItems.transform.GetChild(i).gameObject);
        }
        listDic.Clear();
        float height = preListItem.GetComponent<RectTransform>().sizeDelta.y;
        int listNum = 0;
        for (int i = 0; i < members.Length; i++)
        {
            // Rows are built only for owned members, so listNum counts owned members and gives the
            // positions and container height.
            if(SaveData.GetClass<ListItemData>(members[i], new ListItemData()).ownedNum > 0){
                GameObject item = Instantiate(preListItem, listItems.transform);
                item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -(height + 2) * listNum);
                item.GetComponent<ListItemMemberLevelController>().id = members[i];
                item.GetComponent<ListItemMemberLevelController>().icon.sprite = memberSprites[members[i]];
                Text listName = item.GetComponent<ListItemMemberLevelController>().listName;
                listName.text = LocalizationManager.instance.GetLocalizedValue(memberNames[members[i]]);
                DrawItemData(item);
                item.GetComponent<ListItemMemberLevelController>().upButton.onClick.AddListener(() => {
                    TapUpButton(item);
                    TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
                });
                // A UniRx ReactiveProperty sends its current value when subscribed, so the button
                // state is set at once and again on every coin change. The row's saved cost is
                // read fresh each time.
                pointManager.CoinOwned.Subscribe(n => {
                    item.GetComponent<ListItemMemberLevelController>().upButton.interactable = n >= SaveData.GetClass<ListItemData>(item.GetComponent<ListItemMemberLevelController>().id, new ListItemData()).cost;
                }).AddTo(item);
                listDic.Add(members[i], item);
                listNum++;
            }
        }
        GetComponent<RectTransform>().sizeDelta = new Vector2(0, listNum * (height + 5));
    }

    void DrawItemData(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberLevelController>().id;
        ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
        Text power = go.GetComponent<ListItemMemberLevelController>().power;
        power.text = data.power.ToString() + "coin/min";
        Text level = go.GetComponent<ListItemMemberLevelController>().level;
        level.text = "Lv." + data.level.ToString();
        Text cost = go.GetComponent<ListItemMemberLevelController>().cost;
        cost.text = data.cost.ToString();
        cost.GetComponent<AdjustRectWithText>().CheckBound();
        Button upButton = go.GetComponent<ListItemMemberLevelController>().upButton;
        // Sets the button state straight away after an upgrade, without waiting for the next coin
        // change.
        upButton.interactable = pointManager.CoinOwned.Value >= data.cost;
    }

    /// <summary>
    /// Power gains the old cost and the cost then doubles, so each level costs twice the one
    /// before.
    /// </summary>
    ListItemData CalcPowerAndCost(ListItemData data)
    {
        data.power += data.cost;
        data.cost = data.cost * 2;
        return data;
    }
    
    /// <summary>
    /// Ids without a row, such as unowned members, are ignored.
    /// </summary>
    public void UpdateListItem(string id)
    {
        if (listDic.ContainsKey(id))
        {
            DrawItemData(listDic[id]);
        }
    }
}
