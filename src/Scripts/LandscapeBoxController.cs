/*
 * Builds a list of buildings from ResourceManager data, one row per building, and turns row taps
 * into saved state changes, building spawns or removals, and camera moves. Per-building state
 * lives in SaveData as a ListItemData keyed by building id. Each tap handler reads that record,
 * changes a flag, writes it back and then redraws rows through DrawItemData. Start must call
 * SetLandscape before DrawList, because DrawList reads the arrays and dictionaries it fills.
 * ZoomCamera starts a 5 second coroutine that returns the camera to the land menu unless a newer
 * zoom or ResetTimer stops it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using UnityEngine.Analytics;
using System;
using TapticPlugin;

public class LandscapeBoxController : MonoBehaviour
{
	public GameObject preListItem;
    public GameObject listItems;
    public BuildingController buildingCtlr;

    private string[] buildings;
    private Dictionary<string, string> buildingNames;
    private Dictionary<string, Sprite> buildingSprites;

    private string[] members;
    private Dictionary<string, string> memberNames;

    private string[] instruments;
    private Dictionary<string, string> instrumentsNames;
    private ResourceManager resourceManager;
    /// <summary>
    /// Maps each building id to its list row; DrawList fills it and UpdateExistList redraws every
    /// row through it.
    /// </summary>
    private Dictionary<string, GameObject> listDic = new Dictionary<string, GameObject>();

    public ReactiveProperty<int> showedBuildingNum = new ReactiveProperty<int>(0);
    public ReactiveProperty<int> limitBuildingNum = new ReactiveProperty<int>(10);

    public Button buttonChangeStage;
    public Text stageTitle;
    public Text stageArriving;
    public Image stageThumb;
    public StageSelectController stageSelectController;
    /// <summary>
    /// Holds the pending return-to-menu coroutine so it can be stopped before a new one starts.
    /// </summary>
    private IEnumerator delayBackCamera;

    private AudioManager audioManager;

    // Use this for initialization
    void Start ()
	{
        SetLandscape();
        StartCoroutine(DrawList());
        audioManager = Camera.main.GetComponent<AudioManager>();
        // The stage change button is optional; without it no listener is attached.
        if (buttonChangeStage != null)
        {
            buttonChangeStage.onClick.AddListener(() =>
            {
                stageSelectController.ShowStageSelect();
                TapticManager.Impact(ImpactFeedback.Light);
                audioManager.PlayButtonOn();
            });
        }
    }

    /// <summary>
    /// Rows pair building i with instruments[i] and members[i+2], so these arrays must line up by
    /// index and members needs at least two more entries than buildings.
    /// </summary>
    public void SetLandscape()
    {
        resourceManager = Camera.main.GetComponent<ResourceManager>();
        buildings = resourceManager.GetIdBuildings();
        buildingNames = resourceManager.GetNameBuildingDictionary();
        buildingSprites = resourceManager.GetSpriteBuildingDictionary();

        // プレイヤーとボールを除く
        members = resourceManager.GetIdEnemys();
        memberNames = resourceManager.GetNameMemberDictionary();

        instruments = resourceManager.GetIdInstruments();
        instrumentsNames = resourceManager.GetNameInstrumentDictionary();
    }

    private void TapUnlockButton(GameObject go)
    {
        // Coins are deducted here without a balance check; the button's interactable state, set by
        // DrawItemData and the coin subscription, limits unlocking to when the balance covers the
        // cost.
        var id = go.GetComponent<ListItemLandscapeBoxController>().id;
        var save = SaveData.GetClass(id, new ListItemData());
        save.isUnlockBuilding = true;
        Camera.main.GetComponent<PointManager>().CoinOwned.Value -= save.cost;
        SaveData.SetClass(id, save);
        AnalyticsEvent.AchievementUnlocked("Unlock " + id, null);
        // After redrawing, TapOffButton marks the building as shown, spawns it and zooms to it, so
        // an unlock also places the building.
        DrawItemData(go);
        TapOffButton(go);
        // The unlockedOnceTime flag is written only on the first unlock.
        if (!SaveData.ContainsKey("unlockedOnceTime"))
        {
            SaveData.SetInt("unlockedOnceTime", 1);
        }
    }

    private void TapOnButton(GameObject go)
    {
        // The on button appears on shown buildings, so tapping it hides the building: the flag is
        // cleared, BuildingController is told to remove one, all rows are redrawn and the camera
        // returns to the land menu.
        var id = go.GetComponent<ListItemLandscapeBoxController>().id;
        var save = SaveData.GetClass(id, new ListItemData());
        save.isShowingBuilding = false;
        SaveData.SetClass(id, save);

        buildingCtlr.OnDecreaseBuilding.OnNext(id);

        UpdateExistList();

        Camera.main.GetComponent<CameraController>().LandMenu();
    }

    private void TapOffButton(GameObject go)
    {
        // The off button appears on hidden unlocked buildings; tapping it sets the flag, asks
        // BuildingController for one more of this id and focuses the camera on it.
        var id = go.GetComponent<ListItemLandscapeBoxController>().id;
        var save = SaveData.GetClass(id, new ListItemData());
        save.isShowingBuilding = true;
        SaveData.SetClass(id, save);

        buildingCtlr.OnIncreaseBuilding.OnNext(id);

        UpdateExistList();

        ZoomCamera(id);
    }

    private void TapListItem(GameObject go)
    {
        var id = go.GetComponent<ListItemLandscapeBoxController>().id;
        ZoomCamera(id);
    }

    private void ZoomCamera(string id)
    {
        // Any pending return timer is stopped first, so each zoom gets a full 5 seconds.
        if (delayBackCamera != null)
        {
            StopCoroutine(delayBackCamera);
        }
        delayBackCamera = null;

        bool hasTarget = false;
        // Only the first child whose BuildingData id matches is zoomed to, and hasTarget skips
        // later matches. Its child index goes to JumpOne after a 0.2 s delay.
        for (var i = 0; i < buildingCtlr.transform.childCount; i++)
        {
            if (buildingCtlr.transform.GetChild(i).gameObject.GetComponent<BuildingData>().id == id && !hasTarget)
            {
                Camera.main.GetComponent<CameraController>().ZoomObject(buildingCtlr.transform.GetChild(i).gameObject, true);
                StartCoroutine(DelayJump(buildingCtlr.transform.GetChild(i).gameObject, i));
                hasTarget = true;
            }
        }

        // The timer restarts even when no building matched.
        delayBackCamera = DelayBackCamera();
        StartCoroutine(delayBackCamera);
    }

    private IEnumerator DelayJump(GameObject go, int i)
    {
        yield return new WaitForSeconds(0.2f);
        buildingCtlr.JumpOne(go, i);
    }

    IEnumerator DelayBackCamera()
    {
        yield return new WaitForSeconds(5f);
        Camera.main.GetComponent<CameraController>().LandMenu();
    }

    public IEnumerator DrawList()
    {
        // Waits one frame before building the list.
        yield return null;

        delayBackCamera = DelayBackCamera();

        // Destroy is deferred to the end of the frame, so the children stay in place and
        // GetChild(i) reaches every one of them.
        for (var i = 0; i < listItems.transform.childCount; i++ ) {
            Destroy(listItems.transform.GetChild(i).gameObject);
        }
        listDic.Clear();

        // stageIndex selects both the thumbnail and the localized stage name from parallel
        // ResourceManager arrays.
        var stageIndex = SaveData.GetInt("stageIndex");
        stageThumb.sprite = Camera.main.GetComponent<ResourceManager>().GetImageStage()[stageIndex];
        var stageName = Camera.main.GetComponent<ResourceManager>().GetNameStage()[stageIndex];
        stageTitle.text = LocalizationManager.instance.GetLocalizedValue(stageName);
        var until = Camera.main.GetComponent<TimeManager>().GetTimeToNexchange();
        // Adding a minute rounds the remaining time up for the hour and minute display: 0:04:30
        // becomes 0:05:30 and shows 0 hours 5 minutes.
        until += TimeSpan.FromMinutes(1);
        var untilText = LocalizationManager.instance.GetLocalizedValue("STAGE_UNTIL_TIME");
        // Line breaks are stripped from the localized template before Hours and Minutes fill its
        // placeholders.
        untilText = untilText.Replace("\n", string.Empty);
        stageArriving.text = string.Format(untilText, until.Hours, until.Minutes);

        var existNum = 0;
        for ( var i = 0 ; i < buildings.Length ; i++ )
        {
            // 建物の状態
            var save = SaveData.GetClass(buildings[i], new ListItemData());
            if (save.isShowingBuilding)
            {
                existNum++;
            }
        }

        float itemHeight = preListItem.GetComponent<RectTransform>().sizeDelta.y;

        for (var i = 0; i < buildings.Length; i++)
        {
            // リストの生成
            var go = GameObject.Instantiate(preListItem, listItems.transform);
            //プレハブをCanvasに対する子要素にして、位置を調整
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -(itemHeight + 2) * i);

            // 建物
            go.GetComponent<ListItemLandscapeBoxController>().id = buildings[i];
            go.GetComponent<ListItemLandscapeBoxController>().icon.sprite = buildingSprites[buildings[i]];

            Text listName = go.GetComponent<ListItemLandscapeBoxController>().listName;
            var buildingName = LocalizationManager.instance.GetLocalizedValue(buildingNames[buildings[i]]);
            listName.text = buildingName;

            // 建物の登場人物
            var memberName = memberNames[members[i+2]];
            var animalName = LocalizationManager.instance.GetLocalizedValue(memberName);
            var comingAnimal = LocalizationManager.instance.GetLocalizedValue("LANDMENU_COMINGANIMAL");
            // The first character of the localized animal name is upper-cased, which needs a
            // non-empty name.
            go.GetComponent<ListItemLandscapeBoxController>().animalText.text = $"{comingAnimal}{char.ToUpper(animalName[0]) + animalName.Substring(1)}";

            // 建物の楽器
            var instrumentName = instrumentsNames[instruments[i]];
            var localInstrumentName = LocalizationManager.instance.GetLocalizedValue(instrumentName);
            var available = LocalizationManager.instance.GetLocalizedValue("LANDMENU_AVAILABLESOUND");
            go.GetComponent<ListItemLandscapeBoxController>().musicText.text = $"{available}{localInstrumentName}";

            DrawItemData(go);

            // Each handler captures its own row object, so a tap acts on that row's id.
            go.GetComponent<ListItemLandscapeBoxController>().unlockButton.onClick.AddListener(
                () => {
                    TapUnlockButton(go);
                    TapticManager.Impact(ImpactFeedback.Light);
                    audioManager.PlayButtonOn();
				}
            );
            go.GetComponent<ListItemLandscapeBoxController>().onButton.onClick.AddListener(
            () => {
                    TapOnButton(go);
                    TapticManager.Impact(ImpactFeedback.Light);
                    audioManager.PlayButtonOff();
                }
            );
            go.GetComponent<ListItemLandscapeBoxController>().offButton.onClick.AddListener(
            () => {
                    TapOffButton(go);
                    TapticManager.Impact(ImpactFeedback.Light);
                    audioManager.PlayButtonOn();
                }
            );

            go.GetComponent<Button>().onClick.AddListener(
            ()=> {
                TapListItem(go);
                TapticManager.Impact(ImpactFeedback.Light);
                audioManager.PlayButtonOn();
            });

            // Each row re-checks its unlock button whenever the coin balance changes, rereading
            // the saved cost; AddTo ends the subscription when the row is destroyed on redraw.
            Camera.main.GetComponent<PointManager>().CoinOwned
                .Subscribe( n => {
                    go.GetComponent<ListItemLandscapeBoxController>().unlockButton.interactable = n >= SaveData.GetClass(go.GetComponent<ListItemLandscapeBoxController>().id, new ListItemData()).cost;
                })
                .AddTo(go);

            listDic.Add(buildings[i], go);
        }

        // The container height uses a 5-unit step plus 48, so 3 rows of height 100 give 363.
        GetComponent<RectTransform>().sizeDelta = new Vector2(0, buildings.Length * (itemHeight + 5) + 48);
    }

    private void DrawItemData(GameObject go)
    {
        var id = go.GetComponent<ListItemLandscapeBoxController>().id;
        var save = SaveData.GetClass(id, new ListItemData());

        // 値段
        var cost = go.GetComponent<ListItemLandscapeBoxController>().cost;
        cost.text = save.cost.ToString();
        cost.GetComponent<AdjustRectWithText>().CheckBound(false);
        // 解放ボタン
        var unlockButton = go.GetComponent<ListItemLandscapeBoxController>().unlockButton;
        // Unlock is visible only for locked buildings and can be tapped only when coins cover the
        // saved cost.
        unlockButton.interactable = Camera.main.GetComponent<PointManager>().CoinOwned.Value >= save.cost;
        unlockButton.gameObject.SetActive(!save.isUnlockBuilding);
        // オンボタン
        var onButton = go.GetComponent<ListItemLandscapeBoxController>().onButton;
        var offButton = go.GetComponent<ListItemLandscapeBoxController>().offButton;
        // An unlocked building shows exactly one of the two toggles, on while shown and off while
        // hidden; a locked one shows neither.
        if (save.isUnlockBuilding)
        {
            onButton.gameObject.SetActive(save.isShowingBuilding);
            if (save.isShowingBuilding) {
                // A shown building can be hidden only while more than one building is shown, so
                // the last one cannot be removed.
                onButton.interactable = IsEnableOffButton();
                // In the end the active check icon is enabled when hiding is allowed and the
                // inactive icon when it is not.
                go.GetComponent<ListItemLandscapeBoxController>().checkIconActive.enabled = !onButton.interactable;
                go.GetComponent<ListItemLandscapeBoxController>().checkIconActive.enabled = onButton.interactable;
                go.GetComponent<ListItemLandscapeBoxController>().checkIconDisactive.enabled = onButton.interactable;
                go.GetComponent<ListItemLandscapeBoxController>().checkIconDisactive.enabled = !onButton.interactable;
            }
            offButton.gameObject.SetActive(!save.isShowingBuilding);
        }
        else {
            onButton.gameObject.SetActive(false);
            offButton.gameObject.SetActive(false);

        }
    }

    private void UpdateExistList()
    {
        // Every row is redrawn because hiding or showing one building changes whether other rows'
        // on buttons can be pressed.
        foreach (var l in listDic.Values)
        {
            DrawItemData(l);
        }
    }

    /// <summary>
    /// Cancels the pending return to the land menu, so the camera stays where it is.
    /// </summary>
    public void ResetTimer()
    {
        if (delayBackCamera != null)
        {
            StopCoroutine(delayBackCamera);
        }
        delayBackCamera = null;
    }

    /// <summary>
    /// Counts saved entries with isShowingBuilding across all buildings; two or more return true,
    /// while one or none return false.
    /// </summary>
    public bool IsEnableOffButton()
    {
        var existNum = 0;
        for (var i = 0; i < buildings.Length; i++)
        {
            // 建物の状態
            var save = SaveData.GetClass(buildings[i], new ListItemData());
            if (save.isShowingBuilding)
            {
                existNum++;
            }
        }
        return existNum > 1;
    }
}
