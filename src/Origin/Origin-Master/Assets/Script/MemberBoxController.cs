/*
 * Builds a scrolling list with one row per member id from ResourceManager, and shows how many are
 * shown and owned as stored in SaveData. The plus and minus buttons change the saved showedNum,
 * redraw every row and send the id to MemberController's increase or decrease stream. Each tap
 * also zooms the main camera onto a matching member, and a 5 second coroutine then returns the
 * camera to the member menu. ResetTimer cancels that return. Start must fill the id and name
 * tables before DrawList runs, since each row reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MemberBoxController : MonoBehaviour
{
    public ReactiveProperty<int> showedMemberNum = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> showedBuildingNum = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> limitMemberNum = new ReactiveProperty<int>(10);
    public ReactiveProperty<int> limitBuildingNum = new ReactiveProperty<int>(10);
    public GameObject preListItem;
    public GameObject listItems;
    public MemberController memberCtlr;
    /// <summary>
    /// Maps a member id to its row so rows can be redrawn without rebuilding the list.
    /// </summary>
    Dictionary<string, GameObject> listDic = new Dictionary<string, GameObject>();
    string[] members;
    Dictionary<string, string> memberNames, buildingNameDictionaryCity, buildingNameDictionaryKitchen, buildingNameDictionaryPark;
    Dictionary<string, Sprite> memberSprites;
    string[] memberIdCity, memberIdKitchen, memberIdPark, buildingIdCity, buildingIdKitchen, buildingIdPark, nameStages;
    /// <summary>
    /// The pending camera-return coroutine; it is kept so that a new zoom or ResetTimer can stop
    /// it.
    /// </summary>
    IEnumerator delayBackCamera;

    void Start()
    {   
        delayBackCamera = DelayBackCamera();
        ResourceManager rManager = Camera.main.GetComponent<ResourceManager>();
        members = rManager.GetIdMembers();
        memberNames = rManager.GetNameMemberDictionary();
        memberSprites = rManager.GetSpriteMemberDictionary();
        memberIdCity = rManager.GetIdEnemysCity();
        memberIdKitchen = rManager.GetIdEnemysKitchen();
        memberIdPark = rManager.GetIdEnemysPark();
        buildingIdCity = rManager.GetIdBuildingCity();
        buildingIdKitchen = rManager.GetIdBuildingKitchen();
        buildingIdPark = rManager.GetIdBuildingPark();
        buildingNameDictionaryCity = rManager.GetNameBuildingDictionaryCity();
        buildingNameDictionaryKitchen = rManager.GetNameBuildingDictionaryKitchen();
        buildingNameDictionaryPark = rManager.GetNameBuildingDictionaryPark();
        nameStages = rManager.GetNameStage();
       
        DrawList();
    }

    /// <summary>
    /// The notification goes out before the new count is saved. The zoom then searches from the end
    /// for the matching member.
    /// </summary>
    void TapIncreaseButton(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberBoxController>().id;
        ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
        data.showedNum++;
        memberCtlr.OnIncreaseMember.OnNext(id);
        SaveData.SetClass<ListItemData>(id, data);
        UpdateExistList();
        ZoomCamera(id,true);
    }

    /// <summary>
    /// Zooms first. DelayDecrease then saves and redraws at once, but sends OnDecreaseMember only
    /// 0.2 s later.
    /// </summary>
    void TapDecreaseButton(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberBoxController>().id;
        ZoomCamera(id,false);
        StartCoroutine(DelayDecrease(id));
    }

    void TapListItem(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberBoxController>().id;
        ZoomCamera(id,false);
    }


    /// <summary>
    /// Only the first match in the chosen direction is zoomed, because isFound blocks later
    /// matches; isInverse scans from the last child. Every child of memberCtlr is expected to have
    /// an AnimalController. The 5 second return timer restarts even when no match is found.
    /// </summary>
    void ZoomCamera(string id, bool isInverse){
        if(delayBackCamera != null){
            StopCoroutine(delayBackCamera);
        }
        delayBackCamera = null;
        bool isFound = false;
        if(isInverse){
            for (int i = memberCtlr.transform.childCount - 1; i >= 0; i--){
                if(memberCtlr.transform.GetChild(i).gameObject.GetComponent<AnimalController>().id == id && !isFound){
                    Camera.main.GetComponent<CameraController>().ZoomObject(memberCtlr.transform.GetChild(i).gameObject, false);
                    isFound = true;
                }
            }
        } else{
            for (int i = 0; i < memberCtlr.transform.childCount; i++){
                if(memberCtlr.transform.GetChild(i).gameObject.GetComponent<AnimalController>().id == id && !isFound){
                    Camera.main.GetComponent<CameraController>().ZoomObject(memberCtlr.transform.GetChild(i).gameObject, false);
                    isFound = true;
                }
            }
        }
        delayBackCamera = DelayBackCamera();
        StartCoroutine(delayBackCamera);
    }


    /// <summary>
    /// Reads the saved data again rather than trusting the row, so the decrement applies to the
    /// latest stored count.
    /// </summary>
    IEnumerator DelayDecrease(string id)
    {
        ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
        data.showedNum--;
        SaveData.SetClass<ListItemData>(id, data);
        UpdateExistList();
        yield return new WaitForSeconds(0.2f);
        memberCtlr.OnDecreaseMember.OnNext(id);
    }

    IEnumerator DelayBackCamera()
    {
        yield return new WaitForSeconds(5);
        Camera.main.GetComponent<CameraController>().MemberMenu();
    }

    /// <summary>
    /// Rebuilds every row. Destroy takes effect at the end of the frame, so the old rows stay until
    /// then, while listDic is emptied right away.
    /// </summary>
    public void DrawList()
    {
        delayBackCamera = DelayBackCamera();
        AudioManager audioManager = Camera.main.GetComponent<AudioManager>();
        for (int i = 0; i < listItems.transform.childCount; i++)
        {
            Destroy(listItems.transform.GetChild(i).gameObject);
        }
        listDic.Clear();
        float height = preListItem.GetComponent<RectTransform>().sizeDelta.y;
        int listNum = 0;
        for (int i = 0; i < members.Length; i++)
        {
            GameObject item = Instantiate(preListItem, listItems.transform);
            // Rows stack downward with a 2 unit gap, e.g. height 60 puts rows at 0, -62, -124.
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -(height + 2) * listNum);
            item.GetComponent<ListItemMemberBoxController>().id = members[i];
            item.GetComponent<ListItemMemberBoxController>().icon.sprite = memberSprites[members[i]];
            if(SaveData.GetClass<ListItemData>(members[i], new ListItemData()).ownedNum == 0){
                // Members the player does not own keep their row but get a faded icon at 20%
                // alpha.
                item.GetComponent<ListItemMemberBoxController>().icon.color = new Color(1,1,1,0.2f);
            }
            Text listName = item.GetComponent<ListItemMemberBoxController>().listName;
            var localeValue = LocalizationManager.instance.GetLocalizedValue(memberNames[members[i]]);
            // Capitalizes the first letter; this assumes the localized name has at least one
            // character.
            listName.text = char.ToUpper(localeValue[0]) + localeValue.Substring(1);
            DrawItemData(item);
            // Each listener captures its own row object, so a tap always acts on the row that was
            // pressed.
            item.GetComponent<ListItemMemberBoxController>().increaseButton.onClick.AddListener(() => {
                TapIncreaseButton(item);
                TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
                audioManager.PlayButtonOn();
            });
            item.GetComponent<ListItemMemberBoxController>().decreaseButton.onClick.AddListener(() => {
                TapDecreaseButton(item);
                TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
                audioManager.PlayButtonOff();
            });
            item.GetComponent<Button>().onClick.AddListener(() => {
                TapListItem(item);
                TapticPlugin.TapticManager.Impact(TapticPlugin.ImpactFeedback.Light);
                audioManager.PlayButtonOn();
            });
            listDic.Add(members[i], item);
            listNum++;
        }
        // The container is sized with a 5 unit step per row, e.g. 3 rows of height 60 give 195.
        GetComponent<RectTransform>().sizeDelta = new Vector2(0, listNum * (height + 5));
    }

    /// <summary>
    /// Counts show as showed/owned, e.g. "2/5". For an unowned member, the area array holding the
    /// id picks the hint. Positions 0 and 1 show the area's stage name, and later positions show
    /// the building at index minus 2, e.g. position 3 in memberIdCity uses buildingIdCity[1]. An id
    /// found in no area array keeps its previous hint text.
    /// </summary>
    void DrawItemData(GameObject go)
    {
        string id = go.GetComponent<ListItemMemberBoxController>().id;
        ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
        Text num = go.GetComponent<ListItemMemberBoxController>().num;
        Text numTextObject = go.GetComponent<ListItemMemberBoxController>().numTextObject;
        Button increaseButton = go.GetComponent<ListItemMemberBoxController>().increaseButton;
        Button decreaseButton = go.GetComponent<ListItemMemberBoxController>().decreaseButton;
        num.text = string.Format("{0}/{1}", data.showedNum, data.ownedNum);
        if(SaveData.GetClass<ListItemData>(id, new ListItemData()).ownedNum == 0){
            string statusText = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_STAGE");
            string unlockText = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_UNLOCK");
            // Korean uses a particle-aware variant of the unlock string.
            if(SaveData.GetString("localizeLang", string.Empty) == "localizeKr"){
                unlockText = LocalizationManager.instance.GetLocalizedValueParticle("MEMBERMENU_UNLOCK", LocalizationManager.ParticleType.Objective);
            }
            if(System.Array.Exists(memberIdCity, value => value == id)){
                if(System.Array.IndexOf(memberIdCity, id) < 2){
                    string stage = LocalizationManager.instance.GetLocalizedValue(nameStages[0]);
                    numTextObject.text = string.Format(statusText, stage);
                } else{
                    string buildingId = buildingIdCity[System.Array.IndexOf(memberIdCity, id)-2];
                    string buildingName = buildingNameDictionaryCity[buildingId];
                    string localizeBuildingName = LocalizationManager.instance.GetLocalizedValue(buildingName);
                    numTextObject.text = string.Format(unlockText, localizeBuildingName);
                }
            } else if(System.Array.Exists(memberIdKitchen, value => value == id)){
                if(System.Array.IndexOf(memberIdKitchen, id) < 2){
                    string stage = LocalizationManager.instance.GetLocalizedValue(nameStages[1]);
                    numTextObject.text = string.Format(statusText, stage);
                } else{
                    string buildingId = buildingIdKitchen[System.Array.IndexOf(memberIdKitchen, id)-2];
                    string buildingName = buildingNameDictionaryKitchen[buildingId];
                    string localizeBuildingName = LocalizationManager.instance.GetLocalizedValue(buildingName);
                    numTextObject.text = string.Format(unlockText, localizeBuildingName);
                }
            } else if(System.Array.Exists(memberIdPark, value => value == id)){
                if(System.Array.IndexOf(memberIdPark, id) < 2){
                    string stage = LocalizationManager.instance.GetLocalizedValue(nameStages[2]);
                    numTextObject.text = string.Format(statusText, stage);
                } else{
                    string buildingId = buildingIdPark[System.Array.IndexOf(memberIdPark, id)-2];
                    string buildingName = buildingNameDictionaryPark[buildingId];
                    string localizeBuildingName = LocalizationManager.instance.GetLocalizedValue(buildingName);
                    numTextObject.text = string.Format(unlockText, localizeBuildingName);
                }
            }
        } else{
            string statusText = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_RESTTOADD");
            if(SaveData.GetString("localizeLang", string.Empty) == "localizeKr"){
                statusText = LocalizationManager.instance.GetLocalizedValueParticle("MEMBERMENU_RESTTOADD", LocalizationManager.ParticleType.Objective);
            }
            // Owned members show how many remain to the threshold, e.g. exThreshold 10 and exNum 7
            // shows 3.
            numTextObject.text = string.Format(statusText, data.exThreshold - data.exNum);
        }
        numTextObject.lineSpacing = 0.8f;
        // Enables plus only while showedNum is below ownedNum, and minus only while it is above
        // zero, so the count stays between 0 and ownedNum.
        increaseButton.interactable = data.showedNum < data.ownedNum;
        decreaseButton.interactable = 0 < data.showedNum;
    }

    /// <summary>
    /// Ids without a row are ignored.
    /// </summary>
    void UpdateListItem(string id)
    {
        if (listDic.ContainsKey(id))
        {
            DrawItemData(listDic[id]);
        }
    }

    void UpdateExistList()
    {
        foreach (GameObject go in listDic.Values)
        {
            DrawItemData(go);
        }
    }
    
    /// <summary>
    /// Stops a pending camera return without starting a new one.
    /// </summary>
    public void ResetTimer(){
        if(delayBackCamera != null){
            StopCoroutine(delayBackCamera);
        }
        delayBackCamera = null;
    }
}
