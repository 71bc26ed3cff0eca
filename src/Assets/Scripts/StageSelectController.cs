/*
 * Shows a fading pager of stage cards that is rebuilt on each ShowStageSelect. Any stage other
 * than the current one can be chosen for 1000 coins or for a rewarded ad. A coin tap pays and
 * switches at once. An ad tap stores the card's index in selectedStageIndex, and the switch runs
 * when AdManager's rewardedStream emits ChangeStage. Switching saves stageIndex, records the time
 * with TimeManager, sets the stage on GameManager and fades the panel out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using UnityEngine.Events;
using TapticPlugin;

public class StageSelectController : MonoBehaviour
{
	public GameObject stageSelectItem;
	public RectTransform content;
	public Button backButton;
	public GameObject pagingMarker;

	private ResourceManager resourceManager;
	private PointManager pointManager;

	public BottomBarController bottomBarController;

	private int coinToChange;
	private int selectedStageIndex;

	private List<GameObject> markers = new List<GameObject>();


	private void Start()
	{
		resourceManager = Camera.main.GetComponent<ResourceManager>();
		pointManager = Camera.main.GetComponent<PointManager>();

		AdManager adManager = Camera.main.GetComponent<AdManager>();
		// Only rewards for the ChangeStage ad switch the stage, using the index saved by the last
		// watch-ad tap.
		adManager.rewardedStream
		     .Where(n => n == AdManager.AdName.ChangeStage)
		     .Subscribe(_ => SuccessWatchAd());

		StartCoroutine(LateStart());
	}
    
	private IEnumerator LateStart() 
    {
        yield return null;
		bottomBarController.tapBackButton.Subscribe(_ => {
			HideStageSelect();
		});        
    }
    
	public void ShowStageSelect()
	{
		GetComponent<Canvas>().enabled = true;

		// The managers are fetched again so this method does not rely on Start having already run.
		resourceManager = Camera.main.GetComponent<ResourceManager>();
		pointManager = Camera.main.GetComponent<PointManager>();

		GetComponent<CanvasGroup>().alpha = 0;
		coinToChange = 1000;

		DOTween.To(() => GetComponent<CanvasGroup>().alpha, a => GetComponent<CanvasGroup>().alpha = a, 1, 0.5f)
			.SetEase(Ease.OutCubic);

		// Old cards and paging markers are destroyed before the rebuild. Destroy takes effect at
		// the end of the frame.
		for (int i = 0; i < content.transform.childCount; i++)
			Destroy(content.transform.GetChild(i).gameObject);

		for (int i = 0; i < markers.Count; i++)
			Destroy(markers[i]);
		markers.Clear();

		int stageNum = resourceManager.GetNameStage().Length;
		// itemWidth ends up as the width of the last card made, and below it serves as the page
		// width for every card.
		float itemWidth = 0;

		for (int i = 0; i < stageNum; i++)
		{
			GameObject item = Instantiate(stageSelectItem, content.gameObject.transform);
			item.GetComponent<StageSelectItemController>().Resize(transform.parent.parent.GetComponent<RectTransform>());

			itemWidth = item.GetComponent<RectTransform>().sizeDelta.x;

			item.GetComponent<StageSelectItemController>().SetStageIndex(i);
			item.GetComponent<StageSelectItemController>().image.sprite = resourceManager.GetImageStage()[i];

			string titleText = LocalizationManager.instance.GetLocalizedValue(resourceManager.GetNameStage()[i]);
			item.GetComponent<StageSelectItemController>().title.text = titleText;
			string descriptionText = LocalizationManager.instance.GetLocalizedValue(resourceManager.GetDescriptionStage()[i]);
			item.GetComponent<StageSelectItemController>().description.text = descriptionText;

			// On the current stage's card both buttons are hidden and the current-stage mark is
			// shown. The pay button is interactable only when CoinOwned is at least 1000; when
			// coins fall short, the cost text and coin icon are also tinted white.
			bool isCurrentStage = SaveData.GetInt("stageIndex", 0) == i;
			item.GetComponent<StageSelectItemController>().payCoinButton.gameObject.SetActive(!isCurrentStage);
			item.GetComponent<StageSelectItemController>().payCoinButton.interactable = coinToChange <= pointManager.CoinOwned.Value;

			if (coinToChange > pointManager.CoinOwned.Value)
			{
				item.GetComponent<StageSelectItemController>().cost.color = Color.white;
				item.GetComponent<StageSelectItemController>().coinIcon.color = Color.white;
			}
			// Each listener captures its own card object, so each button acts on that card's stage
			// index.
			item.GetComponent<StageSelectItemController>().payCoinButton.onClick.AddListener(() =>
			{
				TapPayCoinButton(item);

				TapticManager.Impact(ImpactFeedback.Light);
				Camera.main.GetComponent<AudioManager>().PlayButtonOn();
			});

			item.GetComponent<StageSelectItemController>().cost.text = coinToChange.ToString();
			item.GetComponent<StageSelectItemController>().cost.gameObject.GetComponent<AdjustRectWithText>().CheckBound(false);

			item.GetComponent<StageSelectItemController>().watchAdButton.gameObject.SetActive(!isCurrentStage);
			item.GetComponent<StageSelectItemController>().watchAdButton.onClick.AddListener(() =>
			{
				TapWatchAdButton(item);

				TapticManager.Impact(ImpactFeedback.Light);
				Camera.main.GetComponent<AudioManager>().PlayButtonOn();
			});

			item.GetComponent<StageSelectItemController>().currentStage.SetActive(isCurrentStage);

			// Markers are 16 apart and centered on x = 0. With 5 stages the offset is 16 * 4 / 2 =
			// 32, which places them at -32, -16, 0, 16 and 32.
			float markerPosX = i * (16) - (16 * (stageNum - 1)) / 2;
			GameObject marker = Instantiate(pagingMarker, transform);
			marker.GetComponent<RectTransform>().anchoredPosition = new Vector2(markerPosX, 60);
			markers.Add(marker);
		}

		// Scrolls the content left by whole pages so the current stage's card is in view. For
		// example, stage 2 with 600-wide cards and spacing 40 gives x = -1280.
		float posX = -SaveData.GetInt("stageIndex",0) * (itemWidth + content.gameObject.GetComponent<HorizontalLayoutGroup>().spacing);
		content.anchoredPosition = new Vector2(posX, content.anchoredPosition.y);

		ChangeMarker(SaveData.GetInt("stageIndex",0));
	}
	public void HideStageSelect()
	{
		DOTween.To(() => GetComponent<CanvasGroup>().alpha, size => GetComponent<CanvasGroup>().alpha = size, 0, 0.5f)
			.OnComplete(() => {
				gameObject.GetComponent<Canvas>().enabled = false;
			});		
	}

	private void TapPayCoinButton(GameObject item)
	{
		// 消える間にもう一度押されても、今のステージや足りないコインでは払わない
		if (coinToChange > pointManager.CoinOwned.Value || SaveData.GetInt("stageIndex", 0) == item.GetComponent<StageSelectItemController>().GetStageIndex())
		{
			return;
		}
		pointManager.CoinOwned.Value-= coinToChange;

		ChangeStage(item.GetComponent<StageSelectItemController>().GetStageIndex());
	}

	private void TapWatchAdButton(GameObject item)
	{
		// Stored for SuccessWatchAd, which runs only when the ad reward arrives. Another watch-ad
		// tap before then replaces it.
		selectedStageIndex = item.GetComponent<StageSelectItemController>().GetStageIndex();

		Camera.main.GetComponent<AdManager>().ShowAd(AdManager.AdName.ChangeStage);
	}

	private void SuccessWatchAd()
	{
		ChangeStage(selectedStageIndex);
	}

	public void ChangeMarker(int index)
	{
		// Dims every marker to 20% alpha, then lights the one at index. An index past the last
		// marker leaves them all dimmed.
		for (int i = 0; i < markers.Count; i++)
		{
			markers[i].GetComponent<Image>().color = new Color(1, 1, 1, 0.2f);
		}
		if (index < markers.Count)
		{
			markers[index].GetComponent<Image>().color = new Color(1, 1, 1, 1);
		}
	}

	private void ChangeStage(int stageIndex)
	{
		SaveData.SetInt("stageIndex", stageIndex);

		Camera.main.GetComponent<TimeManager>().SaveChangeStageTime();

		Camera.main.GetComponent<GameManager>().SetStage(stageIndex);

		HideStageSelect();
	}
}
