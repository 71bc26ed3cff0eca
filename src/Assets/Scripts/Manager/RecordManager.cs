/*
 * Records one member's 32-step beat pattern. A record tap in the stop state moves to prepare and
 * zooms on that member. Recording starts at the next beat count that is a multiple of 32. Animal
 * beats are then drawn, played and stored by step until 32 beats have passed. The take is saved to
 * the member's data, a difficulty-dependent slice is appended to a log file, and the buffer is
 * cleared. recordState and recordId tie these stream subscriptions together.
 */
using System.IO;
using UnityEngine;
using UniRx;
using UnityEngine.Networking;
using System;
using Random = UnityEngine.Random;

public class RecordManager : MonoBehaviour
{
    public enum RecordState { stop, prepare, recording };

    public RecordState recordState { get; private set; }

    public MemberRhythmController memberThythmController;
    public GameObject members;

    string recordId;
    GameManager gameManager;

    public Subject<string> tapRecordButton = new Subject<string> ();
    public Subject<string> tapMuteButton = new Subject<string> ();
    public Subject<string> startRecording = new Subject<string> ();
    public Subject<string> prepareRecording = new Subject<string> ();
    public Subject<string> cancelRecording = new Subject<string> ();
    public Subject<string> finishRecording = new Subject<string> ();

    public Subject<int> animalBeatStream = new Subject<int> ();

    /// <summary>
    /// One slot per step of the 32-beat bar, indexed by BeatCounter % 32.
    /// </summary>
    int[] temporaryScore = new int[32];

    void Start ()
    {
        // Only the first member child whose id matches is zoomed.
        tapRecordButton.Where (_ => recordState == RecordState.stop).Subscribe (id => {
            if (recordState == RecordState.stop)
            {
                recordState = RecordState.prepare;
                prepareRecording.OnNext (id);

                recordId = id;

                bool isFirst = false;
                for (int i = 0; i < members.transform.childCount; i++)
                {
                    if (members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().id == recordId && !isFirst)
                    {
                        Camera.main.GetComponent<CameraController> ().ZoomObject (members.transform.GetChild (i).gameObject, false);
                        isFirst = true;
                    }
                }
            }
            else
            {
                recordState = RecordState.stop;
                SetVolume (0.2f, recordId);

                cancelRecording.OnNext (id);
                recordId = string.Empty;

                Camera.main.GetComponent<CameraController> ().IdleMode ();

            }
        });

        gameManager = Camera.main.GetComponent<GameManager> ();

        // Arms on prepareRecording and fires on the first beat count divisible by 32. For example,
        // a prepare at beat 45 starts recording at 64. The startRecording it emits ends this pass,
        // and Repeat re-arms it for the next prepare.
        gameManager.BeatCounter.SkipUntil (prepareRecording).Where (n => n % 32 == 0).TakeUntil (startRecording).Repeat ().Subscribe (_ => {
            recordState = RecordState.recording;
            startRecording.OnNext (recordId);
            SetVolume (1f, recordId);
        });

        // Fires once on the 32nd beat after startRecording, ending the take; Repeat waits for the
        // next start.
        gameManager.BeatCounter.SkipUntil (startRecording).Take (32).Last().Repeat().Subscribe (_ => {
            recordState = RecordState.stop;
            SetVolume (0.2f, recordId);
            finishRecording.OnNext (recordId);

            // The buffer is stored here, before the loop below zeroes it for the next take.
            ListItemData itemData = SaveData.GetClass<ListItemData> (recordId, new ListItemData ());
            itemData.score = temporaryScore;
            SaveData.SetClass<ListItemData> (recordId, itemData);

            // Easy takes steps 16–23, normal takes steps 16–31, and hard takes all 32 steps.
            string txtEasy = "new int[] {" + temporaryScore[16] + ", " + temporaryScore[17] + ", " + temporaryScore[18] + ", " + temporaryScore[19] + ", " + temporaryScore[20] + ", " + temporaryScore[21] + ", " + temporaryScore[22] + ", " + temporaryScore[23] + "},";
            string txtNormal = "new int[] {" + temporaryScore[16] + ", " + temporaryScore[17] + ", " + temporaryScore[18] + ", " + temporaryScore[19] + ", " + temporaryScore[20] + ", " + temporaryScore[21] + ", " + temporaryScore[22] + ", " + temporaryScore[23] + ", " + temporaryScore[24] + ", " + temporaryScore[25] + ", " + temporaryScore[26] + ", " + temporaryScore[27] + ", " + temporaryScore[28] + ", " + temporaryScore[29] + ", " + temporaryScore[30] + ", " + temporaryScore[31] + "},";
            string txtHard = "new int[] {" + temporaryScore[0] + ", " + temporaryScore[1] + ", " + temporaryScore[2] + ", " + temporaryScore[3] + ", " + temporaryScore[4] + ", " + temporaryScore[5] + ", " + temporaryScore[6] + ", " + temporaryScore[7] + "," + temporaryScore[8] + ", " + temporaryScore[9] + ", " + temporaryScore[10] + ", " + temporaryScore[11] + ", " + temporaryScore[12] + ", " + temporaryScore[13] + ", " + temporaryScore[14] + ", " + temporaryScore[15] + ", " + temporaryScore[16] + ", " + temporaryScore[17] + ", " + temporaryScore[18] + ", " + temporaryScore[19] + ", " + temporaryScore[20] + ", " + temporaryScore[21] + ", " + temporaryScore[22] + ", " + temporaryScore[23] + ", " + temporaryScore[24] + ", " + temporaryScore[25] + ", " + temporaryScore[26] + ", " + temporaryScore[27] + ", " + temporaryScore[28] + ", " + temporaryScore[29] + ", " + temporaryScore[30] + ", " + temporaryScore[31] + "},";

            string txt = string.Empty;
            // Difficulty defaults to 1. Any value other than 0–2 leaves txt empty, and an empty
            // line is still appended.
            if (SaveData.GetInt("difficulty", 1) == 0)
            {
                txt = txtEasy;
            }
            else if(SaveData.GetInt("difficulty", 1) == 1)
            {
                txt = txtNormal;
            } else if (SaveData.GetInt("difficulty", 1) == 2)
            {
                txt = txtHard;
            }

            Debug.Log(txt);
            textSave(txt);

            recordId = string.Empty;

            for (int i = 0; i < temporaryScore.Length; i++)
            {
                temporaryScore[i] = 0;
            }

            Camera.main.GetComponent<CameraController> ().IdleMode ();
        });

        // Only beats between startRecording and finishRecording are taken. Each one is drawn and
        // stored at the current step, and a later beat at the same step overwrites it.
        animalBeatStream.SkipUntil (startRecording).TakeUntil (finishRecording).Repeat ().Subscribe (n => {
            memberThythmController.DrawScore (recordId, gameManager.BeatCounter.Value % 32, n);

            // play music
            for (int i = 0; i < members.transform.childCount; i++)
            {
                if (members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().id == recordId)
                {
                    // Beat code 2 plays a kick, 8 a snare, and 4 or 6 a hi-hat. Other codes are
                    // stored and drawn without sound.
                    if (n == 2)
                    {
                        members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().PlayKick ();
                    }
                    else if (n == 8)
                    {
                        members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().PlaySnare ();
                    }
                    else if (n == 4 || n == 6)
                    {
                        members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().PlayHihat (100f);
                    }
                }
            }

            temporaryScore[gameManager.BeatCounter.Value % 32] = n;
        });

        tapMuteButton.Subscribe (id => {
            SetVolume (0.2f, id);
        });
    }

    /// <summary>
    /// Volume 1 is used while recording; 0.2 is used on stop and mute. Every member child must
    /// carry an AnimalController, since its id is read without a null check.
    /// </summary>
    void SetVolume(float volume, string id)
    {
        for (int i = 0; i < members.transform.childCount; i++)
        {
            if (members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().id == id)
            {
                members.transform.GetChild (i).gameObject.GetComponent<AnimalController> ().SetVolumeTime (volume);
            }
        }
    }

    public void textSave(string txt)
    {
        // Each finished take adds one line to LogData.txt under persistentDataPath.
        StreamWriter sw = new StreamWriter (Application.persistentDataPath + "/LogData.txt", true); //파일을 연다. 없으면 생성하고 있으면 추가한다.
        sw.WriteLine(txt);//str을 저장한다
        sw.Flush();//StreamWriter 버퍼를 비운다
        sw.Close();//파일을 닫는다.
    }
}
