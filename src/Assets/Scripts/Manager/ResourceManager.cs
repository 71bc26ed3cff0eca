/*
 * Builds lookup tables that map string ids to prefabs, sprites, display names and audio clips for
 * members, buildings and instruments across three stages (City, Kitchen, Park), filled from
 * parallel inspector arrays. Awake fills the member tables and the per-stage building-name tables,
 * interleaves the three enemy id lists into the member order, reads the saved stage index, calls
 * SetBuildingData to pick one stage's arrays and rebuild the stage-dependent tables, validates the
 * ordered id arrays, then seeds the saved building list items. The getters hand out the live
 * dictionary and array instances, and SetBuildingData refills those same dictionaries on a stage
 * change.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ResourceManager : MonoBehaviour
{
    /// <summary>
    /// Ten enemy ids per stage; Awake interleaves these three lists by position to build
    /// orderedIdMembers, so reordering them changes the member order.
    /// </summary>
    string[] orderedIdEnemysCity = {"Penguin","Dog","Cat","Cow","Zombie","Gorilla","Zebra","Hippopotamus","Horse","Trex"}; 
    string[] orderedIdEnemysKitchen = {"Frog","Chicken","RubberDuck","Sheep","Ninja","Flamingo","Peacock","Reindeer","Panda","Elephant"}; 
    string[] orderedIdEnemysPark = {"Turtle","Rabbit","Parrot","Koala","Robot","Kangaroo","Lion","PolarBear","Crocodile","Giraffe"}; 

    /// <summary>
    /// Eight building ids per stage; FirstDataSetting prices each by its position through
    /// buildingCosts and unlocks only the one at index 0.
    /// </summary>
    string[] orderedIdBuildingsCity = {"House","Office","Hall","Skyscraper","RedAndBlue","GuitarAmp","Bike","StatueOfLiberty"};
    string[] orderedIdBuildingsKitchen = {"Pans","LadleAndSpatula","Dripper","EamesChair","Refrigerator","Fruits","KetchapAndMustard","Toaster"};
    string[] orderedIdBuildingsPark = {"Playground","Skatepark","Fountain","Hammock","Buggy","Conga","Wheel","Windmill"};

    /// <summary>
    /// Display order of the instruments per stage; CheckOrderedId expects every entry to appear in
    /// the matching idInstruments array.
    /// </summary>
    string[] orderedIdInstrumentsCity = {"EGuitar1","APiano1","Clavinet","Horn","FX","Flute1","Scratch","Rap"};
    string[] orderedIdInstrumentsKitchen = {"AGuitar","EGuitar2","EchoDrum","EPiano","Clap","Drop","Shaker","Wave"};
    string[] orderedIdInstrumentsPark = {"APiano2","Steelpan","Conga","Vibraslap","Flute2","Maraca","KidsVoice","Whistle"};

    /// <summary>
    /// orderedIdMembers is built once in Awake; orderedIdEnemys aliases one stage's enemy array and
    /// is reassigned by SetBuildingData.
    /// </summary>
    string[] orderedIdMembers;
    string[] orderedIdEnemys;

    /// <summary>
    /// The member table is filled once in Awake; the building table is cleared and refilled on
    /// every SetBuildingData call.
    /// </summary>
    Dictionary<string, GameObject> preMemberDictionary = new Dictionary<string, GameObject>();
    Dictionary<string, GameObject> preBuildingDictionary = new Dictionary<string, GameObject>();

    //見られているオブジェクトと名前を紐づけるディクショナリ
    Dictionary<string, string> nameMemberDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Holds the current stage's building names only, while the City, Kitchen and Park tables below
    /// are filled once in Awake and keep every stage.
    /// </summary>
    Dictionary<string, string> nameBuildingDictionary = new Dictionary<string, string>();
    Dictionary<string, string> nameBuildingDictionaryCity = new Dictionary<string, string>();
    Dictionary<string, string> nameBuildingDictionaryKitchen = new Dictionary<string, string>();
    Dictionary<string, string> nameBuildingDictionaryPark = new Dictionary<string, string>();

    //見られているオブジェクトと画像を紐づけるディクショナリ
    Dictionary<string, Sprite> spriteMemberDictionary = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> spriteBuildingDictionary = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> spriteEnemyDictionary = new Dictionary<string, Sprite>();

    Dictionary<string, string> nameInstrumentDictionary = new Dictionary<string, string>();
    /// <summary>
    /// Each instrument has two clips: table 1 takes element 2i of the stage's clip array and table
    /// 2 takes element 2i+1.
    /// </summary>
    Dictionary<string, AudioClip> clipInstrumentDictionary1 = new Dictionary<string, AudioClip>();
    Dictionary<string, AudioClip> clipInstrumentDictionary2 = new Dictionary<string, AudioClip>();
    /// <summary>
    /// These inspector arrays are parallel to the id arrays: entry i of a sprite, prefab or name
    /// array belongs to entry i of the matching id array.
    /// </summary>
    public Sprite[] spriteMembers;
    public Sprite[] spriteBuildingsCity;
    public Sprite[] spriteBuildingsKitchen;
    public Sprite[] spriteBuildingsPark;

    public GameObject[] prefabMembers;
    public GameObject[] prefabBuildingsCity;
    public GameObject[] prefabBuildingsKitchen;
    public GameObject[] prefabBuildingsPark;

    public string[] nameMembers;
    public string[] nameBuildingsCity;
    public string[] nameBuildingsKitchen;
    public string[] nameBuildingsPark;

    public string[] idMembers;
    public string[] idBuildingsCity;
    public string[] idBuildingsKitchen;
    public string[] idBuildingsPark;

    public string[] nameStage;
    public string[] descriptionStage;
    public Sprite[] spriteStages;

    public Sprite[] spritePlayers;
    public string[] namePlayers;

    public string[] idPlayersPurchased;
    public string[] idPlayersFree;

    /// <summary>
    /// Indexed by a building's position within its stage's ordered list, so it needs at least as
    /// many entries as the longest ordered building array (eight).
    /// </summary>
    public int[] buildingCosts;

    /// <summary>
    /// These private arrays alias one stage's public arrays, chosen by SetBuildingData; they stay
    /// null until it first runs.
    /// </summary>
    private Sprite[] spriteBuildings;
    private GameObject[] prefabBuildings;
    private string[] nameBuildings;
    private string[] idBuildings;
    private string[] orderedIdBuildings;

    public string[] idInstrumentsCity;
    public string[] idInstrumentsKitchen;
    public string[] idInstrumentsPark;
    private string[] idInstruments;

    public string[] nameInstrumentsCity;
    public string[] nameInstrumentsKitchen;
    public string[] nameInstrumentsPark;
    private string[] nameInstruments;

    public AudioClip[] clipInstrumentsCity;
    public AudioClip[] clipInstrumentsKitchen;
    public AudioClip[] clipInstrumentsPark;
    private AudioClip[] clipInstruments;

    private string[] orderedIdInstruments;

    public int stageNum;
    /// <summary>
    /// SetBuildingData must run before CheckOrderedId, because the building and instrument checks
    /// read arrays that are null until a stage is selected.
    /// </summary>
    void Awake(){
        //【memberの順序に対応する名前と画像を紐づけ】
        for (int i=0; i<idMembers.Length; i++)
        {
            // Dictionary.Add throws on a repeated id, and a sprite, prefab or name array shorter
            // than idMembers throws an index error.
            preMemberDictionary.Add(idMembers[i], prefabMembers[i]);

            spriteMemberDictionary.Add(idMembers[i],spriteMembers[i]);

            nameMemberDictionary.Add(idMembers[i], nameMembers[i]);
        }

        for (int i=0; i<idBuildingsCity.Length; i++)
        {
            nameBuildingDictionaryCity.Add(idBuildingsCity[i], nameBuildingsCity[i]);
        }

        for (int i=0; i<idBuildingsKitchen.Length; i++)
        {
            nameBuildingDictionaryKitchen.Add(idBuildingsKitchen[i], nameBuildingsKitchen[i]);
        }
        
        for (int i=0; i<idBuildingsPark.Length; i++)
        {
            nameBuildingDictionaryPark.Add(idBuildingsPark[i], nameBuildingsPark[i]);
        }

        // The member order matches idMembers in length but comes from the enemy lists rather than
        // from idMembers itself.
        orderedIdMembers = new string[idMembers.Length];

        // Example: i=0 gives City[0] "Penguin", i=1 Kitchen[0] "Frog", i=2 Park[0] "Turtle", i=3
        // City[1] "Dog"; i/3 is already integer division, and more than 30 members would run past
        // the ten-entry lists.
        for(int i=0;i<orderedIdMembers.Length;i++){
            if(i%3==0){
                orderedIdMembers[i] = orderedIdEnemysCity[Mathf.FloorToInt(i / 3)];
            }else if(i%3==1){
                orderedIdMembers[i] = orderedIdEnemysKitchen[Mathf.FloorToInt(i / 3)];
            }else if(i%3==2){
                orderedIdMembers[i] = orderedIdEnemysPark[Mathf.FloorToInt(i / 3)];
            }
        }

        // With no saved value the stage defaults to 0, the City arrays.
        int stageIndex = SaveData.GetInt("stageIndex",0);
        SetBuildingData(stageIndex);

        CheckOrderedId();

        FirstDataSetting();
    }

    /// <summary>
    /// For each stage and each building, loads the saved ListItemData or a new one, overwrites its
    /// cost from buildingCosts by position, forces the first building unlocked and shown, and saves
    /// it back. Because this runs on every Awake, inspector cost changes reach saved items, while
    /// the unlock and show flags of the other buildings keep their saved values.
    /// </summary>
    void FirstDataSetting(){
        string[][] idBuildings = {orderedIdBuildingsCity,orderedIdBuildingsKitchen,orderedIdBuildingsPark};

        for(int j=0;j<idBuildings.Length;j++){
            for(int i = 0; i<idBuildings[j].Length; i++){
                ListItemData listItem = SaveData.GetClass<ListItemData>(idBuildings[j][i],new ListItemData());

                // Example: Kitchen's "LadleAndSpatula" sits at i=1, so it gets buildingCosts[1],
                // the same cost as "Office" and "Skatepark".
                listItem.cost = buildingCosts[i];

                if(i == 0){        
                    listItem.isUnlockBuilding = true;
                    listItem.isShowingBuilding = true;
                }
                SaveData.SetClass<ListItemData>(idBuildings[j][i],listItem);
            }
        }
    }

    /// <summary>
    /// The getters return the stored instances, so a caller who edits a returned dictionary or
    /// array changes it for every other user.
    /// </summary>
    public Dictionary<string, GameObject> GetPreMemberDictionary()
    {
        return preMemberDictionary;
    }

    public Dictionary<string, GameObject> GetPreBuildingDictionary()
    {
        return preBuildingDictionary;
    }

    public Dictionary<string, Sprite> GetSpriteMemberDictionary()
    {
        return spriteMemberDictionary;
    }

    public Dictionary<string, Sprite> GetSpriteBuildingDictionary()
    {
        return spriteBuildingDictionary;
    }

    public Dictionary<string, string> GetNameMemberDictionary()
    {
        return nameMemberDictionary;
    }

    public Dictionary<string, string> GetNameBuildingDictionary()
    {
        return nameBuildingDictionary;
    }

    public Dictionary<string, string> GetNameBuildingDictionaryCity()
    {
        return nameBuildingDictionaryCity;
    }

    public Dictionary<string, string> GetNameBuildingDictionaryKitchen()
    {
        return nameBuildingDictionaryKitchen;
    }

    public Dictionary<string, string> GetNameBuildingDictionaryPark()
    {
        return nameBuildingDictionaryPark;
    }

    public Dictionary<string, Sprite> GetSpriteEnemyDictionary()
    {
        return spriteEnemyDictionary;
    }

    public Dictionary<string, string> GetNameInstrumentDictionary()
    {
        return nameInstrumentDictionary;
    }

    public Dictionary<string, AudioClip> GetClipInstrumentDictionary1()
    {
        return clipInstrumentDictionary1;
    }

    public Dictionary<string, AudioClip> GetClipInstrumentDictionary2()
    {
        return clipInstrumentDictionary2;
    }

    /// <summary>
    /// Returns the interleaved enemy-based order, not the inspector's idMembers.
    /// </summary>
    public string[] GetIdMembers()
    {
        return orderedIdMembers;
    }

    /// <summary>
    /// Reflects only the stage chosen by the latest SetBuildingData call.
    /// </summary>
    public string[] GetIdBuildings()
    {
        return orderedIdBuildings;
    }

    public string[] GetIdEnemys(){
        return orderedIdEnemys;
    }

    public string[] GetIdEnemysCity(){
        return orderedIdEnemysCity;
    }

    public string[] GetIdEnemysKitchen(){
        return orderedIdEnemysKitchen;
    }

    public string[] GetIdEnemysPark(){
        return orderedIdEnemysPark;
    }

    public string[] GetIdBuildingCity(){
        return orderedIdBuildingsCity;
    }

    public string[] GetIdBuildingKitchen(){
        return orderedIdBuildingsKitchen;
    }

    public string[] GetIdBuildingPark(){
        return orderedIdBuildingsPark;
    }

    public string[] GetIdInstruments()
    {
        return orderedIdInstruments;
    }

    public string[] GetNameStage()
    {
        return nameStage;
    }

    public string[] GetDescriptionStage()
    {
        return descriptionStage;
    }

    public Sprite[] GetImageStage()
    {
        return spriteStages;
    }

    public int[] GetBuildingCosts()
    {
        return buildingCosts;
    }

    /// <summary>
    /// Builds a new array with the free ids first and the purchased ids after them; with 2 free and
    /// 3 purchased it has length 5, and the purchased ids start at index 2.
    /// </summary>
    public string[] GetIdPlayers(){
        string[] idPlayers = new string[idPlayersFree.Length + idPlayersPurchased.Length];
        for(int i=0; i< idPlayersFree.Length; i++){
            idPlayers[i] = idPlayersFree[i];
        }
        for(int i=0; i< idPlayersPurchased.Length; i++){
            idPlayers[idPlayersFree.Length + i] = idPlayersPurchased[i];
        }
        return idPlayers;
    }

    public string[] GetIdPlayersFree(){
        return idPlayersFree;
    }

    public string[] GetIdPlayersPurchased(){
        return idPlayersPurchased;
    }

    public string[] GetNamePlayers()
    {
        return namePlayers;
    }

    public Sprite[] GetImagePlayers()
    {
        return spritePlayers;
    }

    /// <summary>
    /// Points the private arrays at one stage's data and rebuilds the six stage-dependent
    /// dictionaries from them. Only 0, 1 and 2 select a stage; any other value keeps whatever
    /// arrays an earlier call selected.
    /// </summary>
    public void SetBuildingData(int stageIndex){
        if(stageIndex == 0){
            spriteBuildings = spriteBuildingsCity;
            prefabBuildings = prefabBuildingsCity;
            nameBuildings = nameBuildingsCity;
            idBuildings = idBuildingsCity;
            orderedIdBuildings = orderedIdBuildingsCity;
            orderedIdEnemys = orderedIdEnemysCity;
            idInstruments = idInstrumentsCity;
            nameInstruments = nameInstrumentsCity;
            clipInstruments = clipInstrumentsCity;
            orderedIdInstruments = orderedIdInstrumentsCity;
        }else if(stageIndex == 1){
            spriteBuildings = spriteBuildingsKitchen;
            prefabBuildings = prefabBuildingsKitchen;
            nameBuildings = nameBuildingsKitchen;
            idBuildings = idBuildingsKitchen;
            orderedIdBuildings = orderedIdBuildingsKitchen;
            orderedIdEnemys = orderedIdEnemysKitchen;
            idInstruments = idInstrumentsKitchen;
            nameInstruments = nameInstrumentsKitchen;
            clipInstruments = clipInstrumentsKitchen;
            orderedIdInstruments = orderedIdInstrumentsKitchen;
        }else if(stageIndex == 2){
            spriteBuildings = spriteBuildingsPark;
            prefabBuildings = prefabBuildingsPark;
            nameBuildings = nameBuildingsPark;
            idBuildings = idBuildingsPark;
            orderedIdBuildings = orderedIdBuildingsPark;
            orderedIdEnemys = orderedIdEnemysPark;
            idInstruments = idInstrumentsPark;
            nameInstruments = nameInstrumentsPark;
            clipInstruments = clipInstrumentsPark;
            orderedIdInstruments = orderedIdInstrumentsPark;
        }
        // The tables are cleared in place rather than replaced, so dictionaries that callers got
        // from the getters follow the new stage.
        if(preBuildingDictionary.Count() > 0){
            preBuildingDictionary.Clear();
        }
        if(spriteBuildingDictionary.Count()>0){
            spriteBuildingDictionary.Clear();
        }
        if(nameBuildingDictionary.Count()>0){
            nameBuildingDictionary.Clear();
        }
        if(nameInstrumentDictionary.Count()>0){
            nameInstrumentDictionary.Clear();
        }
        if(clipInstrumentDictionary1.Count()>0){
            clipInstrumentDictionary1.Clear();
        }
        if(clipInstrumentDictionary2.Count()>0){
            clipInstrumentDictionary2.Clear();
        }

        // The loop length comes from idBuildings, so the instrument id and name arrays need at
        // least as many entries and the clip array twice as many; with eight buildings it reads
        // clips 0 to 15.
        for (int i=0; i<idBuildings.Length; i++)
        {
            preBuildingDictionary.Add(idBuildings[i], prefabBuildings[i]);

            spriteBuildingDictionary.Add(idBuildings[i],spriteBuildings[i]);

            nameBuildingDictionary.Add(idBuildings[i], nameBuildings[i]);

            nameInstrumentDictionary.Add(idInstruments[i], nameInstruments[i]);

            // Example: for the instrument at i=3, table 1 gets clip 6 and table 2 gets clip 7.
            clipInstrumentDictionary1.Add(idInstruments[i], clipInstruments[i * 2]);
            clipInstrumentDictionary2.Add(idInstruments[i], clipInstruments[i * 2 + 1]);
        }
    }

    /// <summary>
    /// Logs only the first problem it finds: the length checks run in a fixed order and stop at the
    /// first mismatch, and the membership loops return at the first missing id. It only logs, so
    /// Awake goes on with FirstDataSetting. Building and instrument checks cover the current stage
    /// only.
    /// </summary>
    void CheckOrderedId()
    {
        if (orderedIdMembers.Length != idMembers.Length)
        {
            Debug.LogError("orderedIdMembers has different length from idMembers");
        }
        else if(orderedIdBuildings.Length != idBuildings.Length)
        {
            Debug.LogError("orderedIdBuildings has different length from idBuildings");
        }
        else if(orderedIdInstruments.Length != idInstruments.Length)
        {
            Debug.LogError("orderedIdInstruments has different length from idInstruments");
        }
        else
        {
            for (int i = 0; i < idMembers.Length; i++)
            {
                // The membership check runs one way only, so a repeated id in the ordered array
                // that hides a missing one goes undetected.
                if (!idMembers.Contains(orderedIdMembers[i]))
                {
                    Debug.LogError(orderedIdMembers[i] + "is not a part of idMembers");
                    return;
                }
            }
            for (int i = 0; i < idBuildings.Length; i++)
            {
                if (!idBuildings.Contains(orderedIdBuildings[i]))
                {
                    Debug.LogError(orderedIdBuildings[i] + "is not a part of idBuildings");
                    return;
                }
            }
             for (int i = 0; i < idInstruments.Length; i++)
            {
                if (!idInstruments.Contains(orderedIdInstruments[i]))
                {
                    Debug.LogError(orderedIdInstruments[i] + "is not a part of idInstruments");
                    return;
                }
            }
        }
    }


}
