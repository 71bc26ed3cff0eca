/*
 * Keeps screen-space HUD markers pinned above moving 3D objects and spawns short-lived rating
 * labels. Each marker is shown or hidden through its own Canvas component. Three LateUpdate
 * streams set up in Start move a marker only while its Canvas is enabled, so the public Show and
 * SetActive methods just change state and the streams do the tracking. Every placement projects a
 * world point through Camera.main to screen space, then into this canvas's local space using the
 * canvas world camera.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using UnityEngine.UI;

public class HUDController : MonoBehaviour
{
	private Camera uiCamera;
	private Canvas canvas;

	public GameObject preBattlerPoint;
	public GameObject preMemberPoint;
	public PlayersManager playersManager;
	private GameObject player;
    private GameObject enemy;
    public GameObject members;
    // 新規プレイヤーを狙うアイコン
    public GameObject iconNew;
    public GameObject iconFinder;
    public GameObject preRateText;
    // プレイヤーを狙うアイコン
    public GameObject iconProfile;
    public ProfileController profileController;
    public GameObject targetGO;
    public ReactiveProperty<float> amount = new ReactiveProperty<float>(0);

    // Use this for initialization
    void Start ()
	{
		// Every projection below reads canvas and uiCamera, so both must be set here before the
		// streams or ShowRate run.
		canvas = GetComponent<Canvas>();
		uiCamera = canvas.worldCamera;
		// Seeds the profile target; the subscription that follows replaces it whenever
		// PlayersManager reports a new player, and SetActiveProfileIcon can also overwrite it.
		player = playersManager.GetPlayer();
        // playerが置き換わったら更新
		playersManager.playerChanged.Subscribe(go => player = go);
        // iconNewの位置を更新
        Observable.EveryLateUpdate()
            .Where(_ => iconNew.GetComponent<Canvas>().enabled && enemy != null)
            .Subscribe(_ =>
            {
                // The enemy null check in the filter is needed because UpdateNewIconPos
                // dereferences enemy and its first child's mesh.
                UpdateNewIconPos();
            })
            .AddTo(gameObject);
        // iconProfileの位置を更新
        Observable.EveryLateUpdate()
            .Where(_ => iconProfile.GetComponent<Canvas>().enabled)
            .Subscribe(_ =>
            {
                UpdateProfileIconPos();
            })
            .AddTo(gameObject);
        // The finder follows targetGO, so ShowFinder must have set it before this Canvas is
        // enabled.
        Observable.EveryLateUpdate()
            .Where(_ => iconFinder.GetComponent<Canvas>().enabled)
            .Subscribe(_ =>
            {
                UpdateFinderIconPos();
            })
            .AddTo(gameObject);

    }

    // 新規プレイヤーを狙うアイコンを表示
    public void SetActiveNewIcon(bool isActive, GameObject _enemy)
    {
        enemy = _enemy;
        iconNew.GetComponent<Canvas>().enabled = isActive;
    }

    // プレイヤーを狙うアイコンを表示
    public void SetActiveProfileIcon(bool isActive, GameObject _player)
    {
        player = _player;
        // value is the target CanvasGroup alpha and alpha holds the tween delay: showing fades to
        // 1 after 0.6 s, hiding fades to 0 at once.
        float value = 0;
        float alpha = 0;
        if (isActive)
        {
            // Showing enables the Canvas before the fade, so the icon is visible and tracked while
            // it fades in.
            iconProfile.GetComponent<Canvas>().enabled = isActive;
            value = 1;
            alpha = 0.6f;
        }
        DOTween.To(() => iconProfile.GetComponent<CanvasGroup>().alpha,
                size => iconProfile.GetComponent<CanvasGroup>().alpha = size,
                value,
                0.2f)
            .SetDelay(alpha)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                // Hiding disables the Canvas only after the 0.2 s fade ends, which also stops the
                // position stream at that point.
                if (!isActive)
                {
                    iconProfile.GetComponent<Canvas>().enabled = isActive;
                }
            });
    }

    // 新規プレイヤー用アイコンの位置を更新する
    void UpdateNewIconPos()
    {
        // Worldの座標をWindow_Viewかのスクリーン座標に変換する.
        // 新規プレイヤー の SubObject01はメッシュを持っているSubObject
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(
            new Vector3(
                enemy.transform.position.x,
                enemy.transform.position.y + enemy.transform.GetChild(0).gameObject.GetComponent<MeshFilter>().mesh.bounds.size.y * enemy.transform.localScale.y + 0.5f,
                enemy.transform.position.z)
            );
        // スクリーン座標から、ローカル座標に変換.
        Vector2 canvasPos = Vector2.zero;
        // The anchor sits above the enemy pivot by its first child's mesh height times the enemy's
        // Y scale, plus 0.5; a mesh 2 tall at scale 1.5 gives 3.5 units up.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            screenPoint, uiCamera,
            out canvasPos);
        // アバターアイコンのポジションをMiniMap内の座標に合わせる.
        if (iconNew.GetComponent<Canvas>().enabled)
        {
            iconNew.GetComponent<RectTransform>().localPosition = canvasPos;
        }
    }

    // プロフィールアイコンの位置を更新する
    void UpdateProfileIconPos()
    {
        // Worldの座標をWindow_Viewかのスクリーン座標に変換する.
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(new Vector3(player.transform.position.x, player.transform.position.y + 2.6f * player.transform.localScale.y, player.transform.position.z));
        // スクリーン座標から、ローカル座標に変換.
        Vector2 canvasPos = Vector2.zero;
        // The anchor is 2.6 units times the player's Y scale above its pivot, for example 5.2 at
        // scale 2.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            screenPoint, uiCamera,
            out canvasPos);
        // アバターアイコンのポジションをMiniMap内の座標に合わせる.
        if (iconProfile.GetComponent<Canvas>().enabled)
        {
            // The 20-unit left shift is in canvas local units and is applied after conversion.
            iconProfile.GetComponent<RectTransform>().localPosition = canvasPos + Vector2.left * 20;
        }
    }

    public void ShowRate(GameObject mole, int rate)
    {
        // A missing target returns before any label is instantiated.
        if (mole == null)
        {
            return;
        }

        var rateText = Instantiate(preRateText, this.transform);
        // Rates 3 and 2 enlarge the label to 1.2 and 1.1; rate 1 keeps the prefab scale, and any
        // other rate leaves the prefab's text and scale as they are.
        if (rate == 3)
        {
            rateText.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("RATE_AWESOME");
            rateText.gameObject.transform.localScale = Vector3.one * 1.2f;
        }
        else if (rate == 2)
        {
            rateText.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("RATE_BRILLIANT");
            rateText.gameObject.transform.localScale = Vector3.one * 1.1f;
        }
        else if (rate == 1)
        {
            rateText.GetComponent<Text>().text = LocalizationManager.instance.GetLocalizedValue("RATE_COOL");
        }
        // プレイヤーの位置表示
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(new Vector3(mole.transform.position.x, mole.transform.position.y + 1f, mole.transform.position.z));
        // スクリーン座標から、ローカル座標に変換.
        Vector2 canvasPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            screenPoint, uiCamera,
            out canvasPos);
        // The label is placed one world unit above the target's pivot, projected once; it does not
        // follow the target afterwards.
        rateText.GetComponent<RectTransform>().localPosition = canvasPos;

        var rateRect = rateText.GetComponent<RectTransform>();
        var canvasGroup = rateText.GetComponent<CanvasGroup>();

        // The fade to 0 and a 100-unit upward drift run together over 1 s, and the label is
        // destroyed when the drift completes.
        var sequence = DOTween.Sequence();
        sequence.Append(
            DOTween
            .To(() => canvasGroup.alpha,
                n => canvasGroup.alpha = n,
                0, 1f)
        ).Join(
            DOTween
            .To(() => rateRect.anchoredPosition,
                n => rateRect.anchoredPosition = n,
                new Vector2(rateRect.anchoredPosition.x, rateRect.anchoredPosition.y + 100), 1f)
            .SetEase(Ease.OutQuart)
            .OnComplete(() => {
                Destroy(rateText);
            })
        );

    }

    public void ShowFinder(GameObject go)
    {
        targetGO = go;
        iconFinder.GetComponent<Canvas>().enabled = true;
        iconFinder.GetComponent<CanvasGroup>().alpha = 1;
        iconFinder.transform.localScale = Vector3.one * 2f;
        // Only the alpha fade carries the Finder id, so a repeated call cancels the earlier fade
        // before its OnComplete can hide the new showing.
        DOTween.Kill("Finder");
        // The icon shrinks from double size to normal over 0.5 s while alpha falls from 1 to 0
        // over 1 s; the Canvas is then disabled and tracking stops.
        iconFinder.transform.DOScale(Vector3.one, 0.5f)
            .SetEase(Ease.OutExpo);
        DOTween.To(() => iconFinder.GetComponent<CanvasGroup>().alpha,
                a => iconFinder.GetComponent<CanvasGroup>().alpha = a,
                0, 1)
            .OnComplete(() => {
                iconFinder.GetComponent<Canvas>().enabled = false;
            })
            .SetId("Finder");
    }

    private void UpdateFinderIconPos()
    {
        // Layer 9 uses half the skinned mesh's bounds height and layer 10 half the MeshFilter mesh
        // height, both unscaled; any other layer falls back to the world point (1,1,1).
        Vector3 pos = Vector3.one;
        if (targetGO.layer == 9)
        {
            // Worldの座標をWindow_Viewかのスクリーン座標に変換する.
            pos = targetGO.transform.position + Vector3.up * targetGO.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds.size.y / 2;
        }
        else if (targetGO.layer == 10)
        {
            // Worldの座標をWindow_Viewかのスクリーン座標に変換する.
            pos = targetGO.transform.position + Vector3.up * targetGO.GetComponentInChildren<MeshFilter>().mesh.bounds.size.y / 2;
        }
        Vector3 screenPoint = Camera.main.WorldToScreenPoint(pos);
        // スクリーン座標から、ローカル座標に変換.
        Vector2 canvasPos = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.GetComponent<RectTransform>(),
            screenPoint, uiCamera,
            out canvasPos);
        iconFinder.GetComponent<RectTransform>().localPosition = canvasPos;
    }
}
