/*
 * Runs the game's state machine and the beat clock that its audio and turns follow. When gameState
 * becomes Battle or Idle, subscribers switch the camera mode, touch input, the physics raycaster
 * and the volume. While the state is not Stop, a per-frame stream adds up song time and steps
 * BeatCounter once per sixteenth-beat interval, wrapping at BeatOfBGMLength. Count 0 restarts the
 * BGM loop. Start wires all of this before LateStart moves to Idle, applies the stage rotation and
 * shows either the start flow or the tutorial character selection.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class GameStateReactiveProperty : ReactiveProperty<GameState>
	{
		public GameStateReactiveProperty () {}

		public GameStateReactiveProperty (GameState initialValue) : base(initialValue) { }
	}
	
public class GameManager : MonoBehaviour
{
	[Header("BPM")]
	public static float BPM = 100; //1分間の拍数。
	/// <summary>
	/// A beat lasts 60/BPM seconds, and a quarter of it is 15/BPM, so at 100 BPM one step is 0.15
	/// s. It is computed once at static initialisation, so a later change to BPM does not update
	/// it.
	/// </summary>
	public static float TimePer16Beat = 15 / BPM;
	[Header("Local Position")]
	public static float PlayerPosition = 0; //プレイヤーの座標。SectionのZに使用
	[Header("walk speed")]
	public static ReactiveProperty<float> WalkSpeed = new ReactiveProperty<float>(2);
	public static float NormalSpeed = 2;
	public static float HighSpeed = 6;
	public static float TimeOfFirstBeatCounter = 0; 
	public static int BeatOfBGMLength = 128; //BGMの長さ by拍
	private float timeCounterInASong = 0; //BGM再生開始からの時刻
	/// <summary>
	/// Song time at which the next counter step is due.
	/// </summary>
	private float timeStompFor16thBeat = 0;
	public GameStateReactiveProperty gameState = new GameStateReactiveProperty(GameState.Stop); //ゲームの状態管理
	/// <summary>
	/// Starting at -12, the counter climbs through -1 to 0 after twelve steps, and 0 is when the
	/// BGM loop starts.
	/// </summary>
	public ReactiveProperty<int> BeatCounter = new ReactiveProperty<int>(-12); //拍のカウント. 開始時は-12

	[Space]

	public ScreenController screenController;
	public LandscapeController landscapeController;
	public BuildingController buildingController;
	public LandscapeBoxController landscapeBoxController;
	public MemberController memberController;
	public LoopAnimationController loopAnimationController;
	public PopupController popupController;
	public CoinShopController coinShopController;
	public AudioManager audioManager;
	private BattleManager battleManager;
	public UnityEngine.Audio.AudioMixer audioMixer;	
	public Material[] skyboxMaterial;
	
	public InAppPurchase iap;
	private TouchManager touchManager;
	
	private void Awake()
	{
		//保存してある言語IDを取得、セットする（保存前　："localizeEn"）
		LocalizationManager.instance.LoadLocalizedText(SaveData.GetString("localizeLang", string.Empty));
	}
	
	void Start()
	{
		Application.targetFrameRate = 60;
		touchManager = GetComponent<TouchManager>();
		
		//保存してあるボリュームを取得する
		audioMixer.SetFloat("SE", SaveData.GetFloat("volumeSE", 1f) * 60f - 60f);
		// Maps the saved 0..1 volume onto -60..0 dB on the mixer. For example, 0.5 gives 0.5*60-60
		// = -30.
		audioMixer.SetFloat("BGM", SaveData.GetFloat("volumeBGM", 1f) * 60f - 60f);
		
		battleManager = GetComponent<BattleManager>();
		
		iap = new InAppPurchase();
		
		//ゲームの状態をStopへ変更。
		gameState.Value = GameState.Stop;

		gameState
				.Where(n => n == GameState.Battle)
				.Subscribe(n =>
				{
					Camera.main.GetComponent<CameraController>().isCameraMode = false;
					if (!audioManager.isBattleMode)
						audioManager.SetFirstVol();
					touchManager.enableInteraction = true;
					GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;
                  
				});

		gameState
				.Where(n => n == GameState.Idle)
				.Subscribe(n =>
				{
					Camera.main.GetComponent<CameraController>().isCameraMode = true;
					memberController.ShowMember();
					// Without braces, this condition guards only the next line, so the raycaster
					// is re-enabled on every entry to Idle.
					if (SaveData.GetInt("isTutorialDone", 0) == 1)
                    	touchManager.enableInteraction = false;
                  	GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = true;
					if (audioManager.isBattleMode)
					    audioManager.SetVol();
					WalkSpeed.Value = NormalSpeed;	
				});
		
		// 再生し続けるクエリ。
		var eachFrame = Observable.EveryUpdate()
				.Where(_ => gameState.Value != GameState.Stop);
		
		// 16分の1拍ごとに発火するクエリ。
		eachFrame
				.Where(_ => timeCounterInASong >= timeStompFor16thBeat)
    			.Subscribe(_ =>
				{
					// The due time moves forward by a fixed interval rather than being reset to
					// the current time. If a frame runs long, the counter falls behind and then
					// catches up by one step per frame, because this fires at most once per frame.
					timeStompFor16thBeat += TimePer16Beat;
					// With a length of 128, the values run ..., 126, 127, 0. A negative start
					// simply counts up toward 0.
					if(BeatCounter.Value < BeatOfBGMLength - 1){
						BeatCounter.Value++;
					}else{
						BeatCounter.Value = 0;
					}
				})
				.AddTo(gameObject);

		// 拍ごとに発火するクエリ。
		BeatCounter
				.Where(n => n == 0)
				.Subscribe(n => {
					audioManager.LoopAudio();
					// Marks the moment of count 0 as half a step after now. At 0.15 s per step
					// this is Time.time + 0.075.
					TimeOfFirstBeatCounter = Time.time + TimePer16Beat / 2; //Count=0のタイミング
				});

		// ターンの始まる拍ごとに発火
		BeatCounter
				.Where(n => n % BeatOfBGMLength == 0)
				.Subscribe(_ => {
					audioManager.SetVolForTurn(); 
                  });

		// 再生開始からの時間を数える。
		eachFrame
				.Subscribe(_ => {
					// Song time only grows while the state is not Stop, so the beat clock pauses
					// along with it.
					timeCounterInASong += Time.deltaTime;
				})
				.AddTo(gameObject);

				
		//ゲーム画面を表示
		StartCoroutine(LateStart());

		// The start button enters Battle before the battle begins, so the Battle subscriber has
		// already set up input and audio.
		screenController.tapStartButton.Subscribe(_ => {
			gameState.Value = GameState.Battle;
			battleManager.StartBattle();
			memberController.Breakup(false);
		});

	}
	
	IEnumerator LateStart()
	{
      	// Waits 0.1 s after Start before entering Idle.
      	yield return new WaitForSeconds(0.1f);
		gameState.Value = GameState.Idle;
		ChangeStageIfNeeded();
      
      	// A nonzero tutorial flag marks a returning player. Zero sends the player to character
      	// selection instead.
      	if(SaveData.GetInt("isTutorialDone", 0) != 0)
          StartGameOrLoginBonus();
      
      	if(SaveData.GetInt("isTutorialDone", 0) == 0)
        	StartCoroutine(ShowSelectCharacter());
      
	}
	
	IEnumerator ShowSelectCharacter()
	{
		yield return new WaitForSeconds(0.1f);
		GetComponent<CameraController>().IdleTutorialMode();
		yield return new WaitForSeconds(1f);
		screenController.SetActiveChooseCharacterLabel(true);
	}
	
	public IEnumerator ShowStartButton()
	{
		screenController.SetActiveChooseCharacterLabel(false);
      	
        yield return new WaitForSeconds(1f);
      	screenController.SetActiveTutorialButton(true);
	}
	
	// 戻ってきたプレイヤー: ログインボーナスがあれば先に見せる（ポップアップのボタンが StartGame へ進む）
	void StartGameOrLoginBonus()
	{
		// A positive bonus opens the popup first; otherwise the idle UI shows at once.
		if(GetComponent<PointManager>().GetLoginBonus() > 0)
			popupController.ShowLoginPopup();
		else
			StartGame();
	}
	
	public void StartGame()
	{
      	GetComponent<CameraController>().IdleMode();
		screenController.ShowStageInfo();
		screenController.ShowScreenUI();
	}
	
	private void OnApplicationPause(bool pause)
	{
		
		// No pause or resume handling runs while an ad is showing.
		if(!GetComponent<AdManager>().IsShowing()){

			if (pause) {
				if(SaveData.GetInt("isTutorialDone", 0) != 0){
					// 一時停止でバトル停止
					
					if(gameState.Value == GameState.Battle && battleManager.GetIsPauseEnable()){
						battleManager.SetPause(true);
                    }
					
					GetComponent<TimeManager>().SaveLastPauseTime();
					NotificationManager.instance.SetPushLoginBonus();
	
					SaveData.Save();
				}
			} else {
				// Only when the app resumes more than ten minutes after the last pause is the
				// stage rotation re-checked and the idle flow rerun.
				if(SaveData.GetInt("isTutorialDone", 0) == 1 && gameState.Value != GameState.Stop && GetComponent<TimeManager>().GetTimeFromLastPause().TotalMinutes > 10.0){
					ChangeStageIfNeeded();
					
					if(gameState.Value == GameState.Idle){
						popupController.RemoveAllPopup();
						StartGameOrLoginBonus();
					}
				}
				if(gameState.Value != GameState.Stop){
					// After any resume outside Stop, the BGM restarts twelve steps later.
					ResetCounter(-12); //Idle初回から+12拍目でBGM再生.
				}
			}
		}
	}
	
	public void ResetCounter(int backCount){
		audioManager.StopBGM();
		BeatCounter.Value = backCount;
		GetComponent<AudioManager>().ResetQueueNum();						
	}
	
	private void OnApplicationQuit()
	{
		//アプリケーション終了時にPlayerPrefsを一応セーブ
		SaveData.Save();
	}
	
	public void ChangeState(GameState state, float time = 0)
	{
		// With the default time of 0, the state still changes only after the coroutine's first
		// yield.
		StartCoroutine(LateChange(state, time));
	}
	
	IEnumerator LateChange(GameState state, float time)
	{
		yield return new WaitForSeconds(time);
		gameState.Value = state;
		if(state == GameState.Idle){
			GetComponent<CameraController>().IdleMode();
		}
	}
	
	private void ChangeStageIfNeeded()
	{
		if(GetComponent<TimeManager>().CheckToChangeStage()){
			int stage = SaveData.GetInt("stageIndex", 0);
			// Clamps an out-of-range saved index to the last stage, then advances with
			// wrap-around. With stageNum 3, a saved 2 gives 0, a saved 5 clamps to 2 and gives 0,
			// and a saved 0 gives 1.
			if(stage >= GetComponent<ResourceManager>().stageNum){
				stage = GetComponent<ResourceManager>().stageNum - 1;
			}
			int newStage = stage + 1 < GetComponent<ResourceManager>().stageNum ? stage + 1 : 0;
			SaveData.SetInt("stageIndex", newStage);
			GetComponent<TimeManager>().SaveChangeStageTime();
		}
		SetStage(SaveData.GetInt("stageIndex", 0));
	}
	
	public void SetStage(int stageIndex)
	{
		GetComponent<ResourceManager>().SetBuildingData(stageIndex);

		buildingController.SetBuildings();
		landscapeController.SetRoad(stageIndex);
		loopAnimationController.SetProperty(stageIndex);
		
		landscapeBoxController.SetLandscape();
		StartCoroutine(landscapeBoxController.DrawList());
		// skyboxMaterial needs one entry per stage index.
		GetComponent<Skybox>().material = skyboxMaterial[stageIndex];
		
		StartCoroutine(LateSetAudio());
	}
	
	IEnumerator LateSetAudio()
	{
		// Waits one frame before resetting the counter and reapplying the stage's audio.
		yield return null;
		ResetCounter(-12); //Idle初回から+12拍目でBGM再生
		GetComponent<AudioManager>().SetBuilding();
		GetComponent<AudioManager>().SetStage();
		GetComponent<AudioManager>().SetVol();
	}
}
