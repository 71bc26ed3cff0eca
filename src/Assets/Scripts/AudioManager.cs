/*
 * Builds and drives the game's audio. At Start it creates one child AudioSource per clip under
 * this object, routing music loops to the BGM mixer group and effects to the FX group, then
 * subscribes to building add and remove events to recompute volumes. The music is a pair of loop
 * layers per instrument plus a pair of base loops chosen by the saved stageIndex, and LoopAudio
 * schedules one set of them on the DSP clock, alternating between the two sets. SetVol,
 * SetFirstVol and SetVolForTurn decide which instrument layers are audible, and the remaining Play
 * methods fire one-shot effects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public class AudioManager : MonoBehaviour
{
    public AudioClip scratch1;
    public AudioClip scratch2;
    public AudioClip scratch3;
    public AudioClip scratch4;
    AudioClip[] scratchClips;
    /// <summary>
    /// Four slots, matching the four scratch clips gathered in Start.
    /// </summary>
    AudioSource[] scratchAS = new AudioSource[4];
    public UnityEngine.Audio.AudioMixerGroup audioMixerGroupBGM;
    public UnityEngine.Audio.AudioMixerGroup audioMixerGroupFX;
    public BuildingController buildingCtlr;
    public GameObject BGMWrapper;
    AudioSource cheersAS;
    public AudioClip cheers;
    AudioSource clapAS;
    public AudioClip[] claps;
    AudioSource successClapAS;
    public AudioClip successClap;
    int clapIndex;
    int bgmIndex;
    /// <summary>
    /// Which of the two loop sets was scheduled last; starting at 1 makes the first LoopAudio
    /// schedule set 0.
    /// </summary>
    int queueNum = 1;
    [SerializeField] public bool isBattleMode;
    string[] buildings;
    [SerializeField] public AudioClip stopScratch;
    AudioSource ssSource;
    /// <summary>
    /// Indexed [instrument, set]: each instrument id from ResourceManager gets one source in each
    /// of the two loop sets, so successive loops alternate between them.
    /// </summary>
    AudioSource[,] buildingAS;
    [SerializeField] public AudioClip[] baseClips;
    AudioSource[] baseBuildingAS;
    [SerializeField] public AudioClip shutterClip;
    AudioSource shutterAS;
    [SerializeField] public AudioClip buttonOnSound;
    [SerializeField] public AudioClip buttonOffSound;
    [SerializeField] public AudioClip buttonPlaySound;
    AudioSource buttonOnAS;
    AudioSource buttonOffAS;
    AudioSource buttonPlayAS;
    void Start()
    {
        ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();

        string[] s = resourceManager.GetIdInstruments();
        Dictionary<string, AudioClip> clipInstrumentDictionary1 = resourceManager.GetClipInstrumentDictionary1();
        Dictionary<string, AudioClip> clipInstrumentDictionary2 = resourceManager.GetClipInstrumentDictionary2();
        // The saved stage selects the base loop pair; e.g. stageIndex 2 uses baseClips[4] and
        // baseClips[5], so baseClips needs at least 2*(stageIndex+1) entries.
        int index = SaveData.GetInt("stageIndex",0);
        buildingAS = new AudioSource[s.Length, 2];
        for(int i = 0; i < s.Length; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                GameObject instrumentObj = new GameObject("AudioPlayer");
                instrumentObj.transform.parent = gameObject.transform;
                buildingAS[i, j] = instrumentObj.AddComponent<AudioSource>();
                if (j == 0)
                {
                    // Set 0 takes its clip from the first dictionary and set 1 from the second;
                    // each instrument id must be a key in both or the lookup throws.
                    buildingAS[i, j].clip = clipInstrumentDictionary1[s[i]];
                }
                else
                {
                    buildingAS[i, j].clip = clipInstrumentDictionary2[s[i]];
                }
                buildingAS[i, j].Stop();
                buildingAS[i, j].volume = 1;
                buildingAS[i, j].outputAudioMixerGroup = audioMixerGroupBGM;
            }
        }
        baseBuildingAS = new AudioSource[2];
        for (int i=0;i<2;i++)
        {
            GameObject baseObj = new GameObject("AudioPlayer");
            baseObj.transform.parent = gameObject.transform;
            baseBuildingAS[i] = baseObj.AddComponent<AudioSource>();
            baseBuildingAS[i].clip = baseClips[index*2+i];
            baseBuildingAS[i].Stop();
            baseBuildingAS[i].volume = 1;
            baseBuildingAS[i].outputAudioMixerGroup = audioMixerGroupBGM;
        }
        GameObject stopScratchObj = new GameObject("AudioPlayer");
        stopScratchObj.transform.parent = gameObject.transform;
        ssSource = stopScratchObj.AddComponent<AudioSource>();
        ssSource.clip = stopScratch;
        ssSource.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject cheersObj = new GameObject("AudioPlayer");
        cheersObj.transform.parent = gameObject.transform;
        cheersAS = stopScratchObj.AddComponent<AudioSource>();
        cheersAS.volume = 0.5f;
        cheersAS.clip = cheers;
        cheersAS.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject clapObj = new GameObject("AudioPlayer");
        clapObj.transform.parent = gameObject.transform;
        clapAS = stopScratchObj.AddComponent<AudioSource>();
        clapAS.volume = 0.4f;
        clapAS.clip = claps[0];
        clapAS.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject successClapObj = new GameObject("AudioPlayer");
        successClapObj.transform.parent = gameObject.transform;
        successClapAS = stopScratchObj.AddComponent<AudioSource>();
        successClapAS.volume = 1f;
        successClapAS.clip = successClap;
        successClapAS.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject shutterObj = new GameObject("AudioPlayer");
        shutterObj.transform.parent = gameObject.transform;
        shutterAS = shutterObj.AddComponent<AudioSource>();
        shutterAS.clip = shutterClip;
        shutterAS.outputAudioMixerGroup = audioMixerGroupFX;

        scratchClips = new AudioClip[]{scratch1,scratch2,scratch3,scratch4};
        for (int i = 0; i < scratchClips.Length; i++)
        {
            GameObject scratchObj = new GameObject("AudioPlayer");
            scratchObj.transform.parent = gameObject.transform;
            scratchAS[i] = scratchObj.AddComponent<AudioSource>();
            scratchAS[i].clip = scratchClips[i];
            scratchAS[i].Stop();
            scratchAS[i].volume = 0.5f;
            scratchAS[i].outputAudioMixerGroup = audioMixerGroupFX;
        }

        GameObject buttonOnObj = new GameObject("AudioPlayer");
        buttonOnObj.transform.parent = gameObject.transform;
        buttonOnAS = buttonOnObj.AddComponent<AudioSource>();
        buttonOnAS.clip = buttonOnSound;
        buttonOnAS.volume = 0.4f;
        buttonOnAS.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject buttonOffObj = new GameObject("AudioPlayer");
        buttonOffObj.transform.parent = gameObject.transform;
        buttonOffAS = buttonOffObj.AddComponent<AudioSource>();
        buttonOffAS.clip = buttonOffSound;
        buttonOffAS.volume = 0.4f;
        buttonOffAS.outputAudioMixerGroup = audioMixerGroupFX;

        GameObject buttonPlayObj = new GameObject("AudioPlayer");
        buttonPlayObj.transform.parent = gameObject.transform;
        buttonPlayAS = buttonPlayObj.AddComponent<AudioSource>();
        buttonPlayAS.clip = buttonPlaySound;
        buttonPlayAS.volume = 0.5f;
        buttonPlayAS.outputAudioMixerGroup = audioMixerGroupFX;

        // Any building added or removed recomputes layer volumes; SetVol reads buildings, so
        // SetBuilding must have run before these events fire.
        buildingCtlr.OnIncreaseBuilding.Subscribe(id => { SetVol(); });
        buildingCtlr.OnDecreaseBuilding.Subscribe(id => { SetVol(); });
    }

    public void LoopAudio()
    {
		StartCoroutine (UnsyncroReserveAudio(AudioSettings.dspTime));

    }
    IEnumerator UnsyncroReserveAudio(double time){
		queueNum = queueNum == 1 ? 0 : 1;
        // Start time is half of GameManager.TimePer16Beat after the DSP time captured in
        // LoopAudio, the same for every source, so all layers start together even though
        // scheduling spans several frames.
        baseBuildingAS[queueNum].PlayScheduled (time + GameManager.TimePer16Beat / 2f);

        for(int i = 0;i < buildingAS.GetLength(0); i++)
        {
            buildingAS[i, queueNum].PlayScheduled (time + GameManager.TimePer16Beat / 2f);
            // Yields a frame after every second instrument (i = 1, 3, 5…), spreading the
            // PlayScheduled calls over frames; the fixed time argument keeps the start times
            // unchanged.
            if (i % 2 == 1)
                yield return null;
        }
    }
    /// <summary>
    /// Caches the building ids that SetVol pairs with buildingAS rows by index.
    /// </summary>
    public void SetBuilding()
    {
        buildings = Camera.main.GetComponent<ResourceManager>().GetIdBuildings();
    }
    public void StopBGM()
    {
        for (int i = 0; i < buildingAS.GetLength(0); i++)
        {
            buildingAS[i, 0].Stop();
            buildingAS[i, 1].Stop();
        }
        baseBuildingAS[0].Stop();
        baseBuildingAS[1].Stop();
    }

    public void SetVol()
    {
        // Leaves battle mode, so SetVolForTurn does nothing until SetFirstVol turns it back on.
        isBattleMode = false;
        // Row 0 is not touched here; each other row is set to 0.6 when the saved ListItemData for
        // the building at the same index is showing, otherwise muted, and the base loops are set
        // to 0.9. buildings needs at least as many entries as there are instrument rows.
        for(int i = 1; i < buildingAS.GetLength(0); i++)
        {
            ListItemData l = SaveData.GetClass(buildings[i], new ListItemData());
            if (l.isShowingBuilding)
            {
                for(int j=0;j<2;j++)
                buildingAS[i, j].volume = 0.6f;
            }
            else
            {
                for (int j = 0; j < 2; j++)
                    buildingAS[i, j].volume = 0;
            }
            for(int j = 0; j < 2; j++)
                baseBuildingAS[j].volume = 0.9f;
           }

    }

    public void ResetQueueNum()
    {
        queueNum = 1;
    }

    /// <summary>
    /// In battle mode each call unmutes one more instrument row: after SetFirstVol the first call
    /// brings row 1 to 0.6, the next row 2, and once the index passes the last row calls only
    /// increment bgmIndex.
    /// </summary>
    public void SetVolForTurn()
    {
        if (isBattleMode)
        {
            bgmIndex++;
            if (bgmIndex < buildingAS.GetLength(0)) {
                for (int i= 0; i < 2; i++)
                {
                    buildingAS[bgmIndex, i].volume = 0.6f;
                }
            }
        }
    }
    /// <summary>
    /// Applies the saved building volumes first, because SetVol clears isBattleMode, and only then
    /// enters battle mode with the turn counter reset.
    /// </summary>
    public void SetFirstVol()
    {
        SetVol();
        isBattleMode = true;
        bgmIndex = 0;
    }
    /// <summary>
    /// Stops both sets of every instrument and both base loops, then plays the stop-scratch effect.
    /// </summary>
    public void SetGameOver()
    {
        for (int i = 0;i < buildingAS.GetLength(0); i++) {
            for (int j = 0; j < 2; j++)
            {
                buildingAS[i, j].Stop();
            }
        }
        for (int j = 0; j < 2; j++)
        {
            baseBuildingAS[j].Stop();
        }
        ssSource.Play();
    }
    /// <summary>
    /// Maps a length of 4, 8, 16 or 32 to scratch clips 0 to 3; any other length plays clip 0.
    /// </summary>
    public void PlayScratch(int length)
    {
        int index = 0;
        if (length == 4)
            index = 0;
        else if (length == 8)
            index = 1;
        else if (length == 16)
            index = 2;
        else if (length == 32)
            index = 3;
        scratchAS[index].Play();
    }
    public void PlaySuccessClap(int level)
    {
        // Volume scales linearly with level: level 1 gives about 0.33 and level 3 gives full
        // volume.
        successClapAS.volume = level / 3f;
        successClapAS.Play();
    }

    /// <summary>
    /// Swaps clips on the sources Start created for the current saved stage, without creating new
    /// ones; the instrument list must not have more ids than when Start built the rows.
    /// </summary>
    public void SetStage()
    {
        int index = SaveData.GetInt("stageIndex", 0);
        ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();

        string[] s = resourceManager.GetIdInstruments();
        Dictionary<string, AudioClip> clipInstrumentDictionary1 = resourceManager.GetClipInstrumentDictionary1();
        Dictionary<string, AudioClip> clipInstrumentDictionary2 = resourceManager.GetClipInstrumentDictionary2();
        for (int i = 0; i < s.Length; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                if (j == 0)
                {
                    buildingAS[i, j].clip = clipInstrumentDictionary1[s[i]];
                }
                else
                {
                    buildingAS[i, j].clip = clipInstrumentDictionary2[s[i]];
                }
            }
        }
        for (int i=0;i<2;i++)
        {
            baseBuildingAS[i].clip = baseClips[index * 2 + i];
        }
    }

    public void PlayCheers()
    {
        cheersAS.Play();
    }
    public void PlayClap()
    {
        // Advances before playing and wraps to 0 at the end, so the first call plays claps[1], or
        // claps[0] when there is only one clip.
        clapIndex++;
        if (clapIndex == claps.Length)
            clapIndex = 0;
        clapAS.clip = claps[clapIndex];
        clapAS.Play();
    }
    public void PlayShutter()
    {
        shutterAS.Play();
    }
    public void PlayButtonOn()
    {
        buttonOnAS.Play();
    }
    public void PlayButtonOff()
    {
        buttonOffAS.Play();
    }
    public void PlayButtonPlay()
    {
        buttonPlayAS.Play();
    }
}
