/*
 * Drives one game camera. Each frame it slides a wrapper object after the player and aims at a
 * point built from the player's z coordinate plus an animated offset and a shake offset. Public
 * mode methods retarget that view with DOTween sequences, and each one follows the same pattern:
 * kill the sequences still in sequenceList, raise isAutoCamera, tween orthographic size, local
 * position and targetOffset together, then store the new sequence so the next mode can kill it.
 * isAutoCamera, isCameraMode and isMenuOpen are shared gates for the UniRx touch streams created
 * in Start, which turn drags into orbiting, pinches into zoom and two-finger drags into panning,
 * each with decaying momentum. The bonus path chains a player turn into one of three randomly
 * chosen orbit animations timed from GameManager.TimePer16Beat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.NiceVibrations;
using DG.Tweening;
using UnityEngine.PostProcessing;
using UniRx;
using System.Linq;

public class CameraController : MonoBehaviour {
    public PlayersManager playersManager;
    /// <summary>
    /// The followed object. It is replaced whenever playersManager.playerChanged emits.
    /// </summary>
    GameObject player; // 追従するプレイヤー
    /// <summary>
    /// Last sampled player position. The follow loop diffs against it each frame to move
    /// cameraWrap, and its z alone, plus targetOffset, forms the look-at point and the orbit pivot.
    /// </summary>
    Vector3 playerPos; //プレイヤーの座標
    public ScreenController uiController;
    public GameObject menu;
    /// <summary>
    /// Shifted every frame by the player's movement in the follow loop.
    /// </summary>
    public GameObject cameraWrap;
    public Button cameraButton;
    /// <summary>
    /// While true, the raycaster-toggle stream and MapRotate ignore touches. MapZoom and MapMove do
    /// not check it.
    /// </summary>
    public bool isMenuOpen = false;
    /// <summary>
    /// Gates every touch stream. It is set in Start, ResultMode, ZoomForPhoto and SuccessShareView,
    /// and cleared by EnemyTurn and PlayerTurn.
    /// </summary>
    public bool isCameraMode = false;
    public RectTransform canvasRect;
    /// <summary>
    /// Last pick made in PlayerTurn; the next pick is redrawn until it differs. Because it starts
    /// at 0, the first pick is 1 or 2.
    /// </summary>
    int ranNum; // カメラ切り替え用のランダム数値
    public GameObject directionLight; //ディレクションライト
    public GameObject spotlight; //追加ライト
    public GameObject paperParticleFX;
    /// <summary>
    /// Added to (0, 0, playerPos.z) to form the look-at point and the orbit pivot. Most modes tween
    /// it, and MapMove pans it.
    /// </summary>
    Vector3 targetOffset; // ターゲットからのズラす座標
    /// <summary>
    /// Written only by Shake and added to the look-at point on top of targetOffset.
    /// </summary>
    Vector3 shakeOffset; // 揺れによるズラす座標
    /// <summary>
    /// Reset to -1 on every PlayerTurn and set to turnNum + 1 only when the BackSide framing is
    /// chosen.
    /// </summary>
    public int backSideTurn; // 記録ボスのためのターン数
    /// <summary>
    /// Half the height of the current target's mesh bounds. It is recomputed on player change, in
    /// IdleMode, in ZoomObject and in ZoomForPhoto, and it lifts camera positions and look-at
    /// offsets.
    /// </summary>
    float targetHight;
    /// <summary>
    /// Mesh-bounds depth of the last measured target. ZoomForPhoto and SuccessShareView use it to
    /// move the camera back.
    /// </summary>
    float targetSizeZ;
    /// <summary>
    /// True while a mode sequence runs. Every touch stream skips frames while it is set, and each
    /// sequence's completion callback clears it.
    /// </summary>
    bool isAutoCamera = true; // 自動カメラモードの時にTrue
    /// <summary>
    /// EnemyTurn and PlayerTurn set this and changeEase. An enemy turn 0 gets 1 s with InOutExpo;
    /// every other turn gets 0.5 s with InOutCubic. Most transitions read them.
    /// </summary>
    float changeTime = 0.5f; // カメラ位置を相互するときの時間
    public Ease changeEase = Ease.InOutCubic;

    public PostProcessingProfile iOSProfile;      //iOSのポストプロファイル
    public PostProcessingProfile AndroidProfile;      //Androidのポストプロファイル
    /// <summary>
    /// The profile applied in Start. IdleMode and the turn methods toggle its effects on this same
    /// object.
    /// </summary>
    PostProcessingProfile profile;
    DepthOfFieldModel.Settings modelSettings;

    //Previousの時の特別演出
    public bool isElegulerCamera = false;
    public bool isQuaterCamera = false;


    /// <summary>
    /// Every mode sequence is kept here so ClearAnimation can kill it before the next mode starts.
    /// Shake's sequence is never added.
    /// </summary>
    List<Sequence> sequenceList = new List<Sequence>();

    // カメラへのインタラクションが発生した時に0が入る 9が自動カメラ
    public Subject<int> cameraInteractiveStream = new Subject<int>();

    /// <summary>
    /// When false, the follow loop passes transform.up to LookAt so roll is kept. Only
    /// RotateMoonsaltAroundPlayer clears it; IdleMode, EnemyTurn and PlayerTurn set it back to
    /// true.
    /// </summary>
    bool isFixZAxis = true;// y軸回転のみ

    // Start is called before the first frame update
    void Start() {
        // プレイヤーを設定
        player = playersManager.GetPlayer();
        // Re-measures the target whenever the player is swapped. Layer 9 objects are measured
        // through the SkinnedMeshRenderer's shared mesh and all others through a MeshFilter in
        // children, so each kind needs that component.
        playersManager.playerChanged.Subscribe(go => {
            player = go;
            // Resyncing playerPos here keeps the follow loop from copying the jump to the new
            // player into cameraWrap as if it were movement.
            playerPos = player.transform.position;
            // サイズを算出
            if (player.layer == 9) { // team
                // Half the height serves as the look-at lift; the full depth is kept for backing
                // off in the photo and share views.
                targetHight = player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y / 2;
                targetSizeZ = player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.z;
            }
            else { // other
                targetHight = player.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y / 2;
                targetSizeZ = player.GetComponentInChildren<MeshFilter>().mesh.bounds.size.z;
            }
        });

        // Uses targetHight as it stands at this point. If playerChanged has not emitted yet, it is
        // still 0 and the aim starts at ground level.
        targetOffset = new Vector3(0, targetHight, 0);

        // Applies AndroidProfile and reads its depth-of-field settings. Later effect toggles
        // change this same profile object.
        profile = AndroidProfile;
        gameObject.GetComponent<PostProcessingBehaviour>().profile = profile;
        modelSettings = profile.depthOfField.settings;

        isCameraMode = true;

        // タップで拡大縮小 回転 MapMap処理
        MapZoom();
        MapRotate();
        MapMove();
        // タップ処理とかぶらないように実行
        Observable.EveryUpdate()
            .Select(_=>Input.touches)
            .DelayFrame(1)
            .Where(touches => touches.Count() > 0 && !isMenuOpen && !isAutoCamera && isCameraMode)
            .Subscribe(touches => {
                if (touches[0].phase == TouchPhase.Moved) {
                    // A squared delta above 1 means the first touch moved more than one pixel this
                    // frame. Only touch 0 is checked.
                    if (touches[0].deltaPosition.sqrMagnitude > 1) {
                        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;
                    }
                }
                if (touches[0].phase == TouchPhase.Ended || touches[0].phase == TouchPhase.Canceled) {
                    GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = true;
                }
            })
            .AddTo(this);

        // 初期位置にカメラを設置
        transform.position = new Vector3(80.05979f, 189.3522f, 111.3349f);
        transform.rotation = Quaternion.Euler(new Vector3(22.381f, -151.529f, 0f));
        GetComponent<Camera>().orthographicSize = 60f;

        // プレイヤーの移動に追従して注視する
        Observable.EveryUpdate()
            .Subscribe(_ => {
                // Follow step: x moves at half the player's rate, z matches it fully, and y is
                // ignored. Example: if the player goes from (0,0,10) to (2,0,14), cameraWrap
                // shifts by (1,0,4).
                cameraWrap.transform.localPosition += new Vector3((player.transform.position.x - playerPos.x) / 2, 0, player.transform.position.z - playerPos.z);
                playerPos = player.transform.position;
                if (isFixZAxis) {
                    // The look-at point keeps only the player's z. Its x and y come from
                    // targetOffset and shakeOffset, so sideways and vertical framing is set
                    // through targetOffset.
                    transform.LookAt(playerPos.z * Vector3.forward + targetOffset + shakeOffset);
                }
                else {
                    // Passing transform.up keeps the roll that RotateMoonsaltAroundPlayer applies,
                    // instead of snapping back to world up.
                    transform.LookAt(playerPos.z * Vector3.forward + targetOffset + shakeOffset, transform.up);
                }
            })
            .AddTo(this);
    }

    // Idle用 
    public void IdleMode() {
        // Restores the follow defaults. It clears the special-camera flags and relocks roll, turns
        // off depth of field and ambient occlusion, and returns to the orthographic projection
        // that the photo and share views switch off.
        ClearAnimation();
        isMenuOpen = false;
        isAutoCamera = true;
        isFixZAxis = true;
        isElegulerCamera = false;
        isQuaterCamera = false;

        profile.depthOfField.enabled = false;
        profile.ambientOcclusion.enabled = false;
        GetComponent<Camera>().orthographic = true;

        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = true;

        // Orientation here comes from Screen size, not from the canvas as in SideView. Portrait
        // gets size 7; landscape or square gets 5.5.
        var targetSize = Screen.height > Screen.width ? 7 : 5.5f;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                targetSize, 2f)
            .SetEase(Ease.OutExpo)
            .OnComplete(() => {
                // Touch input resumes only when this size tween, the sequence's first step,
                // completes. The joined tweens run for the same 2 seconds.
                isAutoCamera = false;
            })
        );
        // Re-measured here because ZoomObject and ZoomForPhoto may have replaced targetHight with
        // another object's height.
        if (player.layer == 9) { // team
            targetHight = player.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y / 2;
        }
        else { // other
            targetHight = player.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y / 2;
        }
        // Camera height follows the target. A player 2 units tall gives targetHight 1, so the
        // camera goes to y 12 and the aim lift to 3.
        seq.Join(
            transform.DOLocalMove(new Vector3(20, 11 + targetHight, 100), 2f, false).SetEase(Ease.OutExpo)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, targetHight + 2, 0), 2f)
            .SetEase(Ease.OutExpo)
        );

        sequenceList.Add(seq);
    }

    // Landメニュー
    public void LandMenu() {
        // The menu flag is raised and the raycaster disabled before the tweens are killed, so
        // orbiting and 3D taps stay off while the menu is shown.
        isMenuOpen = true;
        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;
        ClearAnimation();

        // Wide size 50 with the aim dropped 12 below the player's z line.
        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                50, 2f)
            .SetEase(Ease.OutExpo)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(50, 2.17f, 0), 2f, false).SetEase(Ease.OutExpo)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, -12, 0), 2f)
            .SetEase(Ease.OutExpo)
        );

        sequenceList.Add(seq);
    }

    // メンバーメニュー
    public void MemberMenu() {
        // Same pattern as LandMenu with a tighter size of 12. The aim sits 10 units back along z
        // and 3 below half the player's height.
        isMenuOpen = true;
        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;
        ClearAnimation();

        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                12, 2f)
            .SetEase(Ease.OutExpo)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(53, 38.4f, 150), 2f, false).SetEase(Ease.OutExpo)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, -3 + targetHight, -10), 2f)
            .SetEase(Ease.OutExpo)
        );

        sequenceList.Add(seq);
    }

    // 操作説明
    public void IdleTutorialMode() {
        // Unlike IdleMode, the camera flags, effects and projection are left as they are.
        ClearAnimation();

        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                3, 2f)
            .SetEase(Ease.OutExpo)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(19.8f, 4, 66.8f), 2f, false).SetEase(Ease.OutExpo)
        );
        // The aim uses changeTime and changeEase while size and position take 2 seconds, so the
        // aim settles before the camera stops moving.
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                Vector3.up * targetHight, changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    // ターン開始演出
    public void EnemyTurn(Vector3 enemyPos, Vector3 playerPos, int beatLength, int turnNum, bool isBoss = false) {
        GetComponent<Camera>().orthographic = true;
        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;

        profile.depthOfField.enabled = false;
        profile.ambientOcclusion.enabled = false;
        isCameraMode = false;
        isFixZAxis = true;

        // The first turn gets a slower 1-second InOutExpo move; later turns use 0.5 s InOutCubic.
        // Every transition called from here reads these values.
        if (turnNum == 0) {
            changeTime = 1f;
            changeEase = Ease.InOutExpo;
        }
        else {
            changeTime = 0.5f;
            changeEase = Ease.InOutCubic;
        }
        // The framing centre is a fraction of the enemy–player offset. With enemyPos z 20 and
        // playerPos z 0, a boss turn aims at z 12 and a normal turn at z 10.
        if (isBoss) {//Boss戦
            SideView((enemyPos - playerPos) * 3 / 5, beatLength, false);
        }
        else if (isQuaterCamera) { // Previous用
            // This call ignores both the gap and beatLength and always uses the 32-beat size of
            // 10.
            QuaterView(Vector3.zero, 32);
        }
        else { // 通常
            SideView((enemyPos - playerPos) / 2, beatLength, false);
        }
    }

    // プレイヤーのターン開始演出
    public void PlayerTurn(Vector3 enemyPos, Vector3 playerPos, int beatLength, int turnNum, bool isBoss, int scoreDifficulty = 0) {
        GetComponent<Camera>().orthographic = true;
        GetComponent<UnityEngine.EventSystems.PhysicsRaycaster>().enabled = false;

        profile.depthOfField.enabled = false;
        profile.ambientOcclusion.enabled = false;
        isCameraMode = false;
        isFixZAxis = true;

        changeTime = 0.5f;
        changeEase = Ease.InOutCubic;

        // Cleared on every player turn; only the BackSide pick records a turn number.
        backSideTurn = -1;

        //カメラワーク設定
        int rand = Random.Range(0, 3);
        while (ranNum == rand) {
            rand = Random.Range(0, 3);
        }
        ranNum = rand;
        // With isQuaterCamera set, no transition starts and whatever sequence is running keeps
        // going.
        if (isQuaterCamera) {
            // もともとのカメラ
        }
        else if (isElegulerCamera) { //Preveiousの時はだけ特別なカメラ演出
            if (rand == 0) {
                ZoomOut((enemyPos - playerPos) / 2);
            }else if (rand == 1) {
                QuaterView(Vector3.zero, 32);
            }else {
                BackSide((enemyPos - playerPos) / 2);
                // Records the turn after this one whenever the back view is chosen.
                backSideTurn = turnNum + 1;
            }
        }
        else { // 通常
            // Boss player turns centre on the player; other turns aim halfway to the enemy.
            Vector3 targetPos = isBoss ? Vector3.zero : (enemyPos - playerPos) / 2;
            SideView(targetPos, beatLength, true);
        }
    }

    public void FailedView(Vector3 position) {
        // beatLength 8 gives size 6, or 3 on a landscape canvas.
        SideView(position, 8, false);
    }

    void SideView(Vector3 position, int beatLength, bool isPlayerTurn) {
        ClearAnimation();

        // Size by beat length: 8 or fewer gives 6, 16 gives 8, 32 gives 8 on player turns or 13 on
        // enemy turns, and any other length keeps 10.
        int targetSize = 10;
        if (beatLength <= 8) {
            targetSize = 6;
        }else if (beatLength == 16) {
            targetSize = 8;
        }else if (beatLength == 32) {
            targetSize = isPlayerTurn ? 8 : 13;
        }
        // Integer halving on landscape or square canvases: 13 becomes 6 and 6 becomes 3.
        if (!GetIsPortraitMode()) {
            targetSize = targetSize / 2;
        }

        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        // The size tween always uses InOutCubic, while position and aim use changeEase.
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                targetSize, changeTime)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        // The camera goes to a fixed side spot at x 160.3 and height 32, level with the framing
        // centre's z.
        seq.Join(
            transform.DOLocalMove(new Vector3(160.3f, 32, position.z), changeTime, false).SetEase(changeEase)
        );
        // 追従カメラモードであられもない方向に向いているときのため、初期値を代入しておく
        float height = GetIsPortraitMode() ? targetHight : -1.6f + targetHight;
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, height + 2, position.z), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    /// <summary>
    /// Views from behind at x -35 and height 29.5 with size 16, level with position.z.
    /// </summary>
    private void BackSide(Vector3 position) {
        ClearAnimation();

        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                16, changeTime)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(-35, 29.5f, position.z), changeTime, false).SetEase(changeEase)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, targetHight + 2, position.z), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    /// <summary>
    /// The camera rises to height 58 at the negated z of position, while the aim uses position.z
    /// itself.
    /// </summary>
    private void TopZoomOut(Vector3 position) {
        ClearAnimation();
        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                12, changeTime)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(0, 58, -position.z), changeTime, false).SetEase(changeEase)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, targetHight + 2, position.z), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    /// <summary>
    /// Wide size 32 from x 61.1 and height 57, level with position.z.
    /// </summary>
    private void ZoomOut(Vector3 position) {
        ClearAnimation();
        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                32, changeTime)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(61.1f, 57, position.z), changeTime, false).SetEase(changeEase)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, targetHight + 2, position.z), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    /// <summary>
    /// Size table: 8 or fewer gives 5, 16 gives 8, 32 gives 10, and any other length keeps 8.
    /// position only feeds the aim's z; the camera goes to a fixed spot at (20, 11 + targetHight,
    /// 25).
    /// </summary>
    void QuaterView(Vector3 position, int beatLength = 32) {
        ClearAnimation();
        isAutoCamera = true;

        int targetSize = 8;
        if (beatLength <= 8) {
            targetSize = 5;
        }
        else if (beatLength == 16) {
            targetSize = 8;
        }
        else if (beatLength == 32) {
            targetSize = 10;
        }
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                targetSize, changeTime)
            .SetEase(Ease.InOutCubic)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(20, 11 + targetHight, 25), changeTime, false).SetEase(changeEase)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, targetHight + 2, position.z), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    // ゲームオーバー用
    public void GameOverMode() {
        // Close size 2.5, with size and move taking a fixed 0.5 s InOutExpo. The aim uses whatever
        // changeTime and changeEase the last turn left.
        ClearAnimation();

        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                2.5f, 0.5f)
            .SetEase(Ease.InOutExpo)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(2.7f, 8.3f, 97.54f), 0.5f, false).SetEase(Ease.InOutExpo)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, 1.5f, 0), changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    public void SetSpotlight(bool isSpotlight) {
        // Only the directional light is switched, and it is turned off when isSpotlight is true.
        directionLight.SetActive(!isSpotlight);
    }

    public void ShowPaperParticleFX() {
        // Spawned as a child of the camera so the effect moves with the view, and destroyed after
        // 5 seconds.
        var effect = Instantiate(paperParticleFX, transform);
        Destroy(effect, 5f);
    }

    public void ResultMode(bool isUp, bool isFirst = false) {
        // Restores touch camera mode and clears the special-camera flags. The transition takes
        // twice changeTime, which is 1 second after a player turn's 0.5.
        ClearAnimation();

        isAutoCamera = true;
        isCameraMode = true;
        isElegulerCamera = false;
        isQuaterCamera = false;

        // isUp lowers both the camera and the aim by 2.
        float hight = isUp ? -2 : 0;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                8, changeTime * 2f).
            SetEase(changeEase)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );
        seq.Join(
            transform.DOLocalMove(new Vector3(4, 4 + hight, 97.54f), changeTime * 2f, false).SetEase(changeEase)
        );
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                new Vector3(0, hight + targetHight, 0), changeTime * 2f)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    // マップの拡張をズームして見せてあげる
    public void ZoomObject(GameObject go, bool isLandscape = false) {
        ClearAnimation();

        isAutoCamera = true;
        float hight = isLandscape ? 2 : 0;
        // Offset that moves the player-based view onto the object; landscape shifts it 2 along z.
        // Example in portrait: player at (0,0,50) and object at (3,0,40) give targetPos (-3,0,10).
        // The camera goes to (17.1,10,10), and the aim offset becomes (3, targetHight - 1, -10),
        // so the look-at point is (3, targetHight - 1, 40), over the object.
        Vector3 targetPos = player.transform.position - new Vector3(go.transform.position.x, 0, go.transform.position.z - hight);
        // Size is the object's full mesh height plus 2 in portrait or 8 in landscape, always read
        // from a MeshFilter.
        float targetLen = go.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y;
        float zoomRatio = isLandscape ? 8 : 2;
        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
                () => GetComponent<Camera>().orthographicSize,
                size => GetComponent<Camera>().orthographicSize = size,
                targetLen + zoomRatio, 0.2f)
            .SetEase(changeEase)
            .OnComplete(() => {
                isAutoCamera = false;
            })
        );

        if (!isLandscape) {
            seq.Join(
                transform.DOLocalMove(new Vector3(14.1f, 10, 20) - targetPos, 0.2f, false).SetEase(changeEase)
            );
        }else {
            seq.Join(
                transform.DOLocalMove(new Vector3(50, 15, 0) - targetPos, 0.2f, false).SetEase(changeEase)
            );
        }
        // Applied after the move is queued, so the extra 5 affects only the aim. Subtracting
        // targetPos lowers the look-at point by 5.
        if (isLandscape) {
            targetPos += Vector3.up * 5;
        }

        // サイズを算出
        if (go.layer == 9) { // team
            targetHight = go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y / 2;
        }
        else { // other
            targetHight = go.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y / 2;
        }

        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                -targetPos + Vector3.down * 1 + Vector3.up * targetHight, 0.2f)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    // 写真撮影用にオブジェクトへズームする
    public void ZoomForPhoto(GameObject go) {
        ClearAnimation();

        // Switches to perspective. IdleMode and the turn methods set orthographic back to true.
        GetComponent<Camera>().orthographic = false;
        isCameraMode = true;
        isAutoCamera = true;
        // Same relative offset as ZoomObject, without the landscape shift.
        Vector3 targetPos = player.transform.position - new Vector3(go.transform.position.x, 0, go.transform.position.z);

        // サイズを算出
        float hight = 0;
        if (go.layer == 9) { // team
            hight = go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y;
            targetSizeZ = go.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.z;
        }
        else { // other
            hight = go.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y;
            targetSizeZ = go.GetComponentInChildren<MeshFilter>().mesh.bounds.size.z;
        }
        targetHight = hight / 2;

        Sequence seq = DOTween.Sequence();
        // The camera ends 1 to the side, half the object's height up, and its height plus depth
        // back along z from the object's ground point. A height of 4 and depth of 2 put it 2 up
        // and 6 back.
        seq.Append(
            transform.DOLocalMove(new Vector3(1f, hight / 2, hight + targetSizeZ) - targetPos, changeTime, false).SetEase(changeEase)
        ).OnUpdate(()=> {
        }).OnComplete(() => {
            isAutoCamera = false;
        });
        seq.Join(
            DOTween.To(
                () => targetOffset,
                pos => targetOffset = pos,
                -targetPos + Vector3.up * targetHight, changeTime)
            .SetEase(changeEase)
        );

        sequenceList.Add(seq);
    }

    // ゲームオーバー画面出現時の画面の揺れ
    public void Shake() {
        // Damped oscillation of the aim along z, scaled by the size read at call time. With size 8
        // the steps reach 2.4, -1.28, 0.64, -0.32 and 0.16, then settle at 0.01, taking 0.5 s in
        // all. It is not stored in sequenceList, so mode changes don't stop it.
        Sequence seq = DOTween.Sequence();
        float size = GetComponent<Camera>().orthographicSize;
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * 0.3f * size, 0.05f)
            .SetEase(Ease.OutQuad)
        );
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * -0.16f * size, 0.1f)
            .SetEase(Ease.InOutQuad)
        );
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * 0.08f * size, 0.1f)
            .SetEase(Ease.InOutQuad)
        );
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * -0.04f * size, 0.1f)
            .SetEase(Ease.InOutQuad)
        );
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * 0.02f * size, 0.1f)
            .SetEase(Ease.InOutQuad)
        );
        seq.Append(
            DOTween.To(
            () => shakeOffset,
                pos => shakeOffset = pos,
                Vector3.forward * 0.01f, 0.05f)
            .SetEase(Ease.InQuad)
        );
    }



    /// <summary>
    /// アニメーションの削除
    /// </summary>
    private void ClearAnimation() {
        // Kill without arguments does not complete a sequence, so the next mode tweens from
        // wherever the camera was left.
        for (int i = 0; i < sequenceList.Count; i++) {
            sequenceList[i].Kill();
        }
        sequenceList.Clear();
    }

    private bool GetIsPortraitMode() {
        // A square canvas counts as landscape.
        return canvasRect.sizeDelta.x < canvasRect.sizeDelta.y;
    }

    // 勝利時のシェア用の画像を取るようのカメラ
    public void SuccessShareView(GameObject enemy, bool _isCameraMode = true) {
        // Neither ClearAnimation nor isAutoCamera is used here. The move is still stored in
        // sequenceList, so a later mode kills it.
        GetComponent<Camera>().orthographic = false;
        isCameraMode = _isCameraMode;
        float length = enemy.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y;
        targetSizeZ = enemy.GetComponentInChildren<MeshFilter>().mesh.bounds.size.z;
        Sequence seq = DOTween.Sequence();
        Vector3 targetPos = new Vector3(enemy.transform.position.x, 0, enemy.transform.position.z);

        // The camera snaps to a high start point, then flies in with DOMove in world space rather
        // than local space.
        transform.position = new Vector3(10, 60, enemy.transform.position.z + 30);
        // The aim jumps at once to the enemy at half its mesh height. The look-at z becomes
        // playerPos.z + (enemy z - player z), which is the enemy's z once the follow loop has
        // synced playerPos.
        targetOffset = (enemy.transform.position.z - player.transform.position.z) * Vector3.forward + Vector3.up * enemy.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y / 2;
        seq.Append(
            transform.DOMove(new Vector3(0.5f, length / 2, targetSizeZ * 1.2f + length * 1.2f + 2) + targetPos, changeTime, false).SetEase(Ease.OutExpo).OnUpdate(() => {

            }).OnComplete(() => {

            })
        );
        sequenceList.Add(seq);
    }

    // ボーナスステージの時のみカメラアングル
    public void BonusCamera(float duration, int bossCounter) {
        // Passing the field playerPos for both positions makes the enemy–player gap zero. Outside
        // the special-camera flags, the result is a side view centred on the player at the 16-beat
        // size, as a non-boss turn.
        PlayerTurn(playerPos, playerPos, 16, 0, false, 0);
        // プレイヤーを回転させる
        StartCoroutine(TurnPlayer(duration, bossCounter));
    }

    /// <summary>
    /// プレイヤーを回転させる
    /// </summary>
    /// <returns></returns>
    IEnumerator TurnPlayer(float duration, int bossCounter) {
        // PlayerTurn has just set changeTime to 0.5, so this wait lets any transition it started
        // finish before the orbit begins.
        yield return new WaitForSeconds(0.5f);
        // Random.value picks the sway 60% of the time, the full orbit 30% and the rolling orbit
        // 10%. Each receives 1.7 times the given duration.
        var ran = Random.value;
        if (ran < 0.6f) {
            LookParadeAndZoomOut(duration * 1.7f);
        }
        else if(ran < 0.9f) {
            RotateAroundPlayer(duration * 1.7f);
        }
        else {
            RotateMoonsaltAroundPlayer(duration * 1.7f);
        }
    }

    // 記録演出用
    void LookParadeAndZoomOut(float duration) {
        // Three tweens share volX: 0 to 1, 1 to 2 and 2 to 3. Each lasts a third of TimePer16Beat
        // * duration, and they are delayed to run back to back. Each update yaws by the change
        // since the last frame, giving -80, +160 and -80 degrees, which nets to zero. If
        // TimePer16Beat * duration is 3 s, the legs start at 0, 1 and 2 s.
        ClearAnimation();
        isAutoCamera = true;
        Sequence seq = DOTween.Sequence();
        float volX = 0f;
        // prevVolX holds the last value seen, so each update rotates only by the increment. Each
        // delayed tween reads volX through its getter when it starts, so it continues from where
        // the previous leg ended.
        float prevVolX = volX;

        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                1, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up + targetOffset,
                    Vector3.up,
                    -80 * addVol);
                prevVolX = volX;
            })
        );
        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                2, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic).SetDelay(GameManager.TimePer16Beat * duration / 3)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up + targetOffset,
                    Vector3.up,
                    160 * addVol);
                prevVolX = volX;
            })
        );
        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                3, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic).SetDelay(GameManager.TimePer16Beat * duration * 2 / 3)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up + targetOffset,
                    Vector3.up,
                    -80 * addVol);
                prevVolX = volX;
            })
        ).OnComplete(() => {
            isAutoCamera = false;
        });
        // seq2 runs beside the sway. After an eighth of the time it zooms to size 3 over a third
        // while the aim moves to half targetHight. It then zooms back to the size saved here over
        // a half, with the aim going to 2 + half targetHight. Size is read and written on
        // Camera.main.
        Sequence seq2 = DOTween.Sequence();
        float orthographicSize = Camera.main.GetComponent<Camera>().orthographicSize;
        seq2.Append(
            DOTween.To(
            () => Camera.main.GetComponent<Camera>().orthographicSize,
                a => Camera.main.GetComponent<Camera>().orthographicSize = a,
                3f, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic).SetDelay(GameManager.TimePer16Beat * duration / 8)
        );
        seq2.Join(
            DOTween.To(
                () => targetOffset,
                a => targetOffset = a,
                Vector3.up * targetHight / 2, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic)
        );
        seq2.Append(
            DOTween.To(
            () => Camera.main.GetComponent<Camera>().orthographicSize,
                a => Camera.main.GetComponent<Camera>().orthographicSize = a,
                orthographicSize,GameManager.TimePer16Beat * duration / 2)
            .SetEase(Ease.InOutCubic)
        );
        seq2.Join(
            DOTween.To(
                () => targetOffset,
                a => targetOffset = a,
                Vector3.up * (2 + targetHight / 2), GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic)
        );

        // Both sequences are stored so the next mode kills both. Only seq's completion clears
        // isAutoCamera.
        sequenceList.Add(seq);
        sequenceList.Add(seq2);
    }

    // プレイヤーをドンと回転
    private void RotateAroundPlayer(float duration) {
        // Full -360 degree yaw over the whole time around a point 4 above the aim. Meanwhile volX
        // tilts the camera about its own right axis: +45 degrees in the first half with InCubic
        // and -45 in the second half with OutCubic, ending level.
        ClearAnimation();
        isAutoCamera = true;

        float vol = 0f;
        float prevVol = vol;

        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
            () => vol,
                a => vol = a,
                1, GameManager.TimePer16Beat * duration)
            .SetEase(Ease.InOutCubic)
            .OnUpdate(() => {
                float addVol = vol - prevVol;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up * 4 + targetOffset,
                    Vector3.up,
                    -360 * addVol);
                prevVol = vol;
            })
        );
        float volX = 0f;
        float prevVolX = volX;

        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                1, GameManager.TimePer16Beat * duration / 2)
            .SetEase(Ease.InCubic)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up * 4 + targetOffset,
                    this.transform.right,
                    45 * addVol);
                prevVolX = volX;
            })
        );
        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                2, GameManager.TimePer16Beat * duration / 2)
            .SetEase(Ease.OutCubic).SetDelay(GameManager.TimePer16Beat * duration / 2)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + Vector3.up * 4 + targetOffset,
                    this.transform.right,
                    -45 * addVol);
                prevVolX = volX;
            })
        ).OnComplete(() => {
            isAutoCamera = false;
        });
        sequenceList.Add(seq);
    }

    // 月面宙返りをしながらくるくる回転
    private void RotateMoonsaltAroundPlayer(float duration) {
        // isFixZAxis is cleared at start so the follow LookAt keeps roll. Each update sets the z
        // Euler angle to -360 * vol, giving one full roll over the whole time. The yaw legs match
        // LookParadeAndZoomOut but pivot on the aim without the extra lift, and completion
        // restores isFixZAxis.
        ClearAnimation();
        isAutoCamera = true;

        float vol = 0f;

        Sequence seq = DOTween.Sequence();
        seq.Append(
            DOTween.To(
            () => vol,
                a => vol = a,
                1, GameManager.TimePer16Beat * duration)
            .SetEase(Ease.InOutCubic).OnStart(()=>isFixZAxis = false).OnUpdate(() => {
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, -360 * vol);
            }).OnComplete(() => {
                isFixZAxis = true;
                isAutoCamera = false;
            })
        );
        float volX = 0f;
        float prevVolX = volX;

        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                1, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + targetOffset,
                    Vector3.up,
                    -80 * addVol);
                prevVolX = volX;
            })
        );
        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                2, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic).SetDelay(GameManager.TimePer16Beat * duration / 3)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + targetOffset,
                    Vector3.up,
                    160 * addVol);
                prevVolX = volX;
            })
        );
        seq.Join(
            DOTween.To(
            () => volX,
                a => volX = a,
                3, GameManager.TimePer16Beat * duration / 3)
            .SetEase(Ease.InOutCubic).SetDelay(GameManager.TimePer16Beat * duration * 2 / 3)
            .OnUpdate(() => {
                float addVol = volX - prevVolX;
                this.transform.RotateAround(
                    playerPos.z * Vector3.forward + targetOffset,
                    Vector3.up,
                    -80 * addVol);
                prevVolX = volX;
            })
        ).OnComplete(() => {
            isAutoCamera = false;
        });
        sequenceList.Add(seq);
    }

    // ピンチ操作
    private void MapZoom() {
        // These locals live on in the closure across frames: zoomSpeed is momentum, and lastDist
        // is the previous finger spread, with 0 meaning there is none.
        float zoomSpeed = 0f;
        float cameraSize = 0f;
        float lastDist = 0.0f;

        Observable.EveryUpdate()
        .Select(_ => Input.touches)
        .Where(_ => !isAutoCamera && isCameraMode)
        .Subscribe(touches => {
                float scroll = 0f;
                // The first frame of a pinch only records the spread. After that, scroll is the
                // change in spread since the previous frame.
                if (touches.Count() > 1) {
                    float d = Vector2.Distance(touches[0].position, touches[1].position);
                    if (lastDist > 0.0f) {
                        scroll = d - lastDist;
                    }
                    lastDist = d;
                }
                else {
                    lastDist = 0.0f;
                }

                // Orthographic zoom example: fingers spreading 50 px add 0.05, so size 10 becomes
                // 9.5. The next frame momentum is 0.0417 and size becomes about 9.1.
                if (Camera.main.orthographic) {
                    cameraSize = Camera.main.orthographicSize;
                    zoomSpeed  += scroll / 1000;
                    // Soft limits: below size 1, momentum is pushed negative, which grows the
                    // size; above 50 it is pushed positive. A hard clamp then keeps the size
                    // between 0.1 and 100.
                    if (cameraSize < 1) {
                        zoomSpeed -= 1 - cameraSize;
                    }
                    if (cameraSize > 50) {
                        zoomSpeed += (cameraSize - 50) / (cameraSize * 0.5f);
                    }
                    cameraSize -= zoomSpeed * cameraSize;
                    if (cameraSize > 100) {
                        cameraSize = 100;
                    }
                    if (cameraSize < 0.1) {
                        cameraSize = 0.1f;
                    }
                    Camera.main.orthographicSize = cameraSize;
                    // Dividing by 1.2 every frame decays the momentum. While the filter blocks
                    // frames it is held unchanged and resumes afterwards.
                    zoomSpeed  /= 1.2f;
                }
                else {
                    // In perspective, distance to the look-at point drives the zoom, with soft
                    // limits at 1 and 100.
                    float targetDist = Vector3.Distance(transform.position, playerPos.z * Vector3.forward + targetOffset);
                    zoomSpeed += scroll / 10;
                    if (targetDist<1) {
                        zoomSpeed -= (1 - targetDist) * 2;
                    }
                    if (targetDist > 100) {
                        zoomSpeed += (targetDist - 100) / (targetDist * 0.5f);
                    }

                    // The step along the view direction is proportional to distance, so the zoom
                    // rate feels the same at any range. The direction is converted into
                    // Camera.main's local space because Translate moves in local space by default.
                    Vector3 pos = Camera.main.transform.InverseTransformDirection(transform.forward * zoomSpeed * targetDist / 100);
                    transform.Translate(pos);
                    zoomSpeed /= 1.2f;
                    
                }
                
            })
            .AddTo(this.gameObject);
    }


    // ドラグ中に動く操作
    private void MapRotate() {
        float rotateSpeedX = 0f;　// 水平方向の移動値
        float rotateSpeedZ = 0f;  // 垂直方向の移動値

        System.IObservable<Touch[]> stream = Observable.EveryUpdate()
            .Select(touches => Input.touches);
        // The second filter blocks orbiting in the Idle state until the saved isTutorialDone flag,
        // defaulting to 0, is set. It needs a GameManager on this same object.
        stream.Where(_ => !isMenuOpen && !isAutoCamera && isCameraMode)
            .Where(_ => !(GetComponent<GameManager>().gameState.Value == GameState.Idle && SaveData.GetInt("isTutorialDone",0) == 0))
            .Subscribe(touches => {
                // A one-finger drag adds its pixel delta divided by 80 as degrees; a 40 px move
                // adds 0.5.
                if (Input.touches.Count() == 1) {
                    rotateSpeedX += Input.touches[0].deltaPosition.x / 80;
                    rotateSpeedZ += Input.touches[0].deltaPosition.y / 80;
                }
                // Below height 0.2, a pitch correction proportional to the depth is added so the
                // orbit pushes back up.
                if (transform.position.y < 0.2f) {
                    rotateSpeedZ += (transform.position.y - 0.2f) / 10;
                }

                // Rotation runs every frame, so momentum continues after the finger lifts. Yaw
                // turns around world up and pitch around the camera's right axis, both about the
                // aim point.
                transform.RotateAround(
                    playerPos.z * Vector3.forward + targetOffset,
                    Vector3.up,
                    rotateSpeedX);
                transform.RotateAround(
                    playerPos.z * Vector3.forward + targetOffset,
                    transform.right,
                    -rotateSpeedZ);
                // Yaw decays by 1.2 and pitch by 1.7 each frame, so pitch stops sooner. A 0.5 yaw
                // then runs 0.417, 0.347 and so on.
                rotateSpeedX /= 1.2f;
                rotateSpeedZ /= 1.7f;
            })
            .AddTo(this.gameObject);
    }

    // フィールドの移動ができっちゃう処理
    private void MapMove() {
        // Vector3.zero marks that no previous two-finger midpoint exists.
        Vector3 lastPos = Vector3.zero;

        Observable.EveryUpdate()
            .Select(_ => Input.touches)
            .Where(_ => !isAutoCamera && isCameraMode)
            .Subscribe(touches => { 
                if (Input.touches.Count() > 1) {
                    if (lastPos != Vector3.zero) {
                        // Pans the aim by the midpoint's movement divided by 500, with y flipped.
                        // A midpoint moving 100 px right raises targetOffset.x by 0.2. This runs
                        // on the same fingers as MapZoom, so a pinch also pans, and it does not
                        // check isMenuOpen.
                        Vector3 addPos = lastPos - Vector3.Lerp(touches[0].position, touches[1].position, 0.5f);
                        addPos.y = -addPos.y;
                        targetOffset -= addPos / 500;
                    }
                    lastPos = Vector3.Lerp(touches[0].position, touches[1].position, 0.5f);
                }else {
                    lastPos = Vector3.zero;
                }
            })
            .AddTo(this.gameObject);
    }
}
