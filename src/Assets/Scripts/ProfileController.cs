/*
 * Shows and hides a profile panel by fading a canvas in and out. The panel holds the current
 * player's level, portrait and localized name, plus the challenge tasks, with cleared ones struck
 * through and dimmed. Its layout is horizontal or vertical depending on screen orientation. Start
 * wires the bottom bar's back button to hiding and the change-player button to opening character
 * selection. It also forwards each player id chosen there to a redraw and then to this panel's own
 * playerChanged stream. ShowProfile redraws from saved data every time before fading in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
using UniRx;
using TapticPlugin;

public class ProfileController : MonoBehaviour
{
    public CoinShopController coinShopController;
    public CharacterSelectController characterSelectController;

    public Image profileImage;
    public Text nameLabel;

    public Button changePlayerButton;
    public Text challengeLabel;
    public Text challengeLevel;
    public Text playerLevel;
    public Text[] taskLabels;

    public GameObject content;
    public GameObject verticalLine;
    public GameObject horizontalLine;
    public GameObject preClearedLine;

    /// <summary>
    /// Emits a newly chosen player id only after the panel has redrawn for it; the only source is
    /// characterSelectController.playerChanged, subscribed in Start.
    /// </summary>
    public Subject<string> playerChanged = new Subject<string>();

    public BottomBarController bottomBarController;

    // Use this for initialization
    void Start()
    {
        PointManager pointManager = Camera.main.GetComponent<PointManager>();

        bottomBarController.tapBackButton.Subscribe(_ =>
        {
            HideProfile();
        });

        changePlayerButton.onClick.AddListener(() =>
        {
            characterSelectController.ShowCharacterSelect();
            TapticManager.Impact(ImpactFeedback.Light);
            Camera.main.GetComponent<AudioManager>().PlayButtonOn();
        });

        characterSelectController.playerChanged.Subscribe(id =>
        {
            DrawPlayerInfo(id);
            playerChanged.OnNext(id);
        });
    }

    public void ShowProfile()
    {
        // Camera mode stays off while the panel is open, and HideProfile turns it back on.
        Camera.main.GetComponent<CameraController>().isCameraMode = false;
        DrawProfile();
        // Alpha is set to 0 before the canvas is enabled, so the half-second fade starts from
        // invisible instead of showing a full frame first.
        GetComponent<CanvasGroup>().alpha = 0;
        GetComponent<Canvas>().enabled = true;
        DOTween.To(() => GetComponent<CanvasGroup>().alpha
        , size => GetComponent<CanvasGroup>().alpha = size
        , 1, 0.5f)
       .SetEase(Ease.OutCubic);

        StartCoroutine(DelayLayourGroup());
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so the single-frame yield lets the old
    /// layout group go before the new one is added and configured.
    /// </summary>
    IEnumerator DelayLayourGroup()
    {
        if (content.GetComponent<VerticalLayoutGroup>() != null)
        {
            Destroy(content.GetComponent<VerticalLayoutGroup>());
        }

        if (content.GetComponent<HorizontalLayoutGroup>() != null)
        {
            Destroy(content.GetComponent<HorizontalLayoutGroup>());
        }

        yield return null;
        // Only when the width is strictly greater than the height are the sections laid out side
        // by side, with the vertical divider and 88 bottom padding. A square or portrait screen
        // stacks them instead, with the horizontal divider and 44 padding.
        if (Screen.width > Screen.height)
        {
            verticalLine.GetComponent<Canvas>().enabled = true;
            horizontalLine.GetComponent<Canvas>().enabled = false;

            content.AddComponent<HorizontalLayoutGroup>();
            content.GetComponent<HorizontalLayoutGroup>().padding.bottom = 88;
            content.GetComponent<HorizontalLayoutGroup>().childControlWidth = true;
            content.GetComponent<HorizontalLayoutGroup>().childControlHeight = true;
            content.GetComponent<HorizontalLayoutGroup>().childForceExpandWidth = false;
            content.GetComponent<HorizontalLayoutGroup>().childForceExpandHeight = true;

        }
        else
        {
            verticalLine.GetComponent<Canvas>().enabled = false;
            horizontalLine.GetComponent<Canvas>().enabled = true;

            content.AddComponent<VerticalLayoutGroup>();
            content.GetComponent<VerticalLayoutGroup>().padding.bottom = 44;
            content.GetComponent<VerticalLayoutGroup>().childControlWidth = true;
            content.GetComponent<VerticalLayoutGroup>().childControlHeight = true;
            content.GetComponent<VerticalLayoutGroup>().childForceExpandWidth = true;
            content.GetComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
        }
    }

    public void HideProfile()
    {
        Camera.main.GetComponent<CameraController>().isCameraMode = true;
        DOTween.To(() => GetComponent<CanvasGroup>().alpha
        , size => GetComponent<CanvasGroup>().alpha = size
        , 0, 0.5f)
        .OnComplete(() =>
        {
            // The canvas is disabled only once the fade has finished, so the panel stays drawn
            // while it fades out.
            gameObject.GetComponent<Canvas>().enabled = false;
        });
        return;
    }

    void DrawProfile()
    {
        string id = SaveData.GetString("playerId", "boy");
        DrawPlayerInfo(id);
        DrawChallenges();
    }

    /// <summary>
    /// The id is matched first against the ordered player id array, and the last matching index
    /// wins. Its sprite and name key come from the arrays at that index. An unmatched id is looked
    /// up directly in the member dictionaries instead.
    /// </summary>
    void DrawPlayerInfo(string id)
    {
        int index = -1;
        // The saved level is zero-based and is shown one-based, so a stored 0 is displayed as "1".
        playerLevel.text = (SaveData.GetInt("playerLevel", 0) + 1).ToString();

        ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();

        for (int i = 0; i < resourceManager.GetIdPlayers().Length; i++)
        {
            if (resourceManager.GetIdPlayers()[i] == id)
            {
                index = i;
            }
        }

        if (index != -1)
        {
            profileImage.sprite = resourceManager.GetImagePlayers()[index];
            string nameKey = resourceManager.GetNamePlayers()[index];
            string localeName = LocalizationManager.instance.GetLocalizedValue(nameKey);
            // Only the first character is uppercased, for example "cat" becomes "Cat".
            nameLabel.text = char.ToUpper(localeName[0]) + localeName.Substring(1);
        }
        else
        {
            profileImage.sprite = resourceManager.GetSpriteMemberDictionary()[id];
            string nameKey = resourceManager.GetNameMemberDictionary()[id];
            string localeName = LocalizationManager.instance.GetLocalizedValue(nameKey);
            nameLabel.text = char.ToUpper(localeName[0]) + localeName.Substring(1);
        }
    }

    void DrawChallenges()
    {
        ChallengeManager challengeManager = Camera.main.GetComponent<ChallengeManager>();

        // The challenge manager's label and cleared arrays are read by the same index i as
        // taskLabels.
        for (int i = 0; i < taskLabels.Length; i++)
        {
            // These are the strike-through lines from the previous draw. Destroy is deferred, so
            // childCount and GetChild(j) stay stable while this loop runs.
            for (int j = 0; j < taskLabels[i].transform.childCount; j++)
            {
                Destroy(taskLabels[i].transform.GetChild(j).gameObject);
            }

            taskLabels[i].text = challengeManager.GetTaskLabels()[i];
            taskLabels[i].GetComponent<AdjustRectWithText>().CheckBound(false);

            if (challengeManager.GetIsCleared()[i])
            {
                GameObject preClearedLineObj = Instantiate(preClearedLine, taskLabels[i].gameObject.transform);
                float labelWidth = taskLabels[i].gameObject.GetComponent<RectTransform>().sizeDelta.x + 16;
                preClearedLineObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-labelWidth / 2, 0);
                preClearedLineObj.GetComponent<RectTransform>().sizeDelta = new Vector2(labelWidth, 2);
                preClearedLineObj.GetComponent<Image>().color = Color.white;
                taskLabels[i].gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;
            }
            else
            {
                if (taskLabels[i].gameObject.transform.childCount > 0)
                {
                    Destroy(taskLabels[i].gameObject.transform.GetChild(0).gameObject);
                }
                taskLabels[i].gameObject.GetComponent<CanvasGroup>().alpha = 1;
            }
        }

        challengeLabel.GetComponent<RectTransform>().sizeDelta += Vector2.one;
        challengeLevel.GetComponent<RectTransform>().sizeDelta += Vector2.one;
    }
}
