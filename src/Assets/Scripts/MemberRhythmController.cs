/*
 * Builds a scrollable list with one row per member whose saved ListItemData has ownedNum above
 * zero, draws each member's saved score as note images, and keeps those rows in step with the beat
 * and with recording. Start loads member ids and sprites from the ResourceManager on the main
 * camera, calls DrawList, then subscribes to GameManager.BeatCounter and to RecordManager's
 * prepare, start, cancel and finish streams. Record and mute taps go the other way, pushing the
 * row's id into RecordManager subjects. All handlers share listDic, which maps a member id to its
 * row.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class MemberRhythmController : MonoBehaviour
{
	public GameObject preListItem;
	public GameObject listItems;
	public GameObject preNote;

	public Sprite scoreUpImage;
	public Sprite scoreDownImage;
	public Sprite scoreTurnImage;
	public Sprite scoreOffImage;

	public RecordManager recordManager;

	/// <summary>
	/// Rebuilt by DrawList and indexed by every RecordManager handler, so an event carrying an id
	/// with no row throws KeyNotFoundException.
	/// </summary>
	Dictionary<string, GameObject> listDic = new Dictionary<string, GameObject>();
	string[] members;
	Dictionary<string, Sprite> memberSprites;
	/// <summary>
	/// Id of the row whose record button was tapped last; stays null until the first tap, and the
	/// countdown writes nothing while it is null.
	/// </summary>
	string tappedButtonId;

	void Start()
	{
		ResourceManager resourceManager = Camera.main.GetComponent<ResourceManager>();
		members = resourceManager.GetIdMembers();
		memberSprites = resourceManager.GetSpriteMemberDictionary();

		DrawList();

		GameManager gameManager = Camera.main.GetComponent<GameManager>();

		// Beat count mod 32 picks the note to highlight, e.g. beat 37 gives 5, the sixth note;
		// every note in each row is dimmed to alpha 0.6 and that one is set white. Rows with too
		// few notes are skipped by the bounds check.
		gameManager.BeatCounter
			.Where(n => gameObject.activeInHierarchy)
			.Select(n => n % 32)
			.Subscribe(n => {
				foreach(GameObject go in listDic.Values) {
					if(0 <= n && n < go.GetComponent<ListItemMemberRhythmController>().score.transform.childCount) {
						GameObject targetNote = go.GetComponent<ListItemMemberRhythmController>().score
							.transform.GetChild(n).gameObject;
						for(int i = 0; i < go.GetComponent<ListItemMemberRhythmController>().score.transform.childCount; i++) {
							go.GetComponent<ListItemMemberRhythmController>().score
								.transform.GetChild(i).gameObject.GetComponent<Image>().color =
								new Color(1, 1, 1, 0.6f);
						}
						go.GetComponent<ListItemMemberRhythmController>().score
							.transform.GetChild(n).gameObject.GetComponent<Image>().color =
							Color.white;
					}
				}
			});

		// While one member prepares to record, every other row's record button is disabled.
		recordManager.prepareRecording
			.Subscribe(id => {
				foreach(GameObject go in listDic.Values) {
					if(go != listDic[id]) {
						go.GetComponent<ListItemMemberRhythmController>().recordButton.interactable = false;
					}
				}
			});

		// Runs on every fourth beat from prepareRecording until startRecording; Repeat
		// resubscribes so the countdown runs again for the next recording. Text is 8 - (n % 32) /
		// 4, e.g. n = 36 gives 36 % 32 = 4, 4 / 4 = 1, shown as 7; n = 28 gives 1.
		gameManager.BeatCounter
			.Where(n => n % 4 == 0)
			.SkipUntil(recordManager.prepareRecording)
			.TakeUntil(recordManager.startRecording)
			.Repeat()
			.Subscribe(n => {
				if(tappedButtonId != null) {
					listDic[tappedButtonId].GetComponent<ListItemMemberRhythmController>().buttonText.text = string.Empty + (8 - n % 32 / 4);
				}
			});

		// Zeroes the saved score before redrawing, so the row shows all-off notes, with a red tint
		// marking the recording row.
		recordManager.startRecording
			.Subscribe(id => {
				string text = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_RECORDING");
				listDic[id].GetComponent<ListItemMemberRhythmController>().buttonText.text = text;
				ClearScore(id);
				listDic[id].GetComponent<ListItemMemberRhythmController>().background.color = new Color(1, 0, 0, 0.16f);
				UpdateListItem(id);
			});

		// Cancel and finish both re-enable every record button and restore the record label and
		// the neutral background.
		recordManager.cancelRecording
			.Subscribe(id => {
				foreach(GameObject go in listDic.Values) {
					go.GetComponent<ListItemMemberRhythmController>().recordButton.interactable = true;
				}
				string text = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_RECORD");
				listDic[id].GetComponent<ListItemMemberRhythmController>().buttonText.text = text;
				listDic[id].GetComponent<ListItemMemberRhythmController>().background.color = new Color(0, 0, 0, 0.05f);
			});

		recordManager.finishRecording
			.Subscribe(id => {
				foreach(GameObject go in listDic.Values) {
					go.GetComponent<ListItemMemberRhythmController>().recordButton.interactable = true;
				}
				string text = LocalizationManager.instance.GetLocalizedValue("MEMBERMENU_RECORD");
				listDic[id].GetComponent<ListItemMemberRhythmController>().buttonText.text = text;
				listDic[id].GetComponent<ListItemMemberRhythmController>().background.color = new Color(0, 0, 0, 0.05f);
			});
	}

	/// <summary>
	/// Old rows are destroyed and listDic cleared first; Add throws if members holds the same id
	/// twice.
	/// </summary>
	public void DrawList()
	{
		for(int i = 0; i < listItems.transform.childCount; i++) {
			Destroy(listItems.transform.GetChild(i).gameObject);
		}
		listDic.Clear();

		// Rows take the prefab height and stack downward with a gap of 2, e.g. height 100 puts the
		// fourth row (count 3) at y = -306.
		float size = preListItem.GetComponent<RectTransform>().sizeDelta.y;
		int count = 0;
		for(int i = 0; i < members.Length; i++) {
			// A member with no saved data gets a new ListItemData as the default.
			if(SaveData.GetClass<ListItemData>(members[i], new ListItemData()).ownedNum > 0) {
				GameObject gameObject = Instantiate(preListItem, listItems.transform);
				gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(
					0,
					-(size + 2) * count);
				gameObject.GetComponent<ListItemMemberRhythmController>().id = members[i];
				gameObject.GetComponent<ListItemMemberRhythmController>().icon.sprite = memberSprites[members[i]];
				// Run as a coroutine because drawing waits one frame.
				StartCoroutine(DrawItemData(gameObject));

				// gameObject is declared inside the loop, so each listener captures its own row.
				gameObject.GetComponent<ListItemMemberRhythmController>().recordButton.onClick.AddListener(
					delegate {
						TapRecoardButton(gameObject);
					});
				gameObject.GetComponent<ListItemMemberRhythmController>().muteButtonOn.onClick.AddListener(
					delegate {
						TapMuteButton(gameObject);
					});
				gameObject.GetComponent<ListItemMemberRhythmController>().muteButtonOff.onClick.AddListener(
					delegate {
						TapMuteButton(gameObject);
					});
				
				listDic.Add(members[i], gameObject);
				count++;
			}
		}

		// Content height is count * (size + 5), e.g. 3 rows of 100 give 315.
		GetComponent<RectTransform>().sizeDelta = new Vector2(0, count * (size + 5));
	}

	/// <summary>
	/// Rebuilds one row's note images from saved data, then shows the mute button that matches
	/// isMuted.
	/// </summary>
	IEnumerator DrawItemData(GameObject go)
	{
		// リズムを描画する
		string id = go.GetComponent<ListItemMemberRhythmController>().id;
		ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
		GameObject score = go.GetComponent<ListItemMemberRhythmController>().score;
		for(int i = 0; i < score.transform.childCount; i++) {
			Destroy(score.transform.GetChild(i).gameObject);
		}

		// Destroy takes effect at the end of the frame, so after this yield the old notes are gone
		// and the new ones are the only children the beat highlighter indexes.
		yield return null;

		Vector2 scoreSize = score.GetComponent<RectTransform>().rect.size;
		float firstLineY = scoreSize.y / 3;
		float secondLineY = 2 * scoreSize.y / 3;

		// Notes 0 to 15 fill the top line and the rest the bottom, spaced width / 17, e.g. width
		// 340 puts note 0 at x 20 and note 16 at x 20 on the second line. Values other than 0, 2,
		// 4, 6 and 8 keep the prefab's sprite.
		for(int i = 0; i < data.score.Length; i++) {
			GameObject gameObject = Instantiate(preNote, score.transform);
			if(i < 16) {
				gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((i + 1) * scoreSize.x / 17, -firstLineY);
			} else {
				gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((i - 16 + 1) * scoreSize.x / 17, -secondLineY);
			}
			if(data.score[i] == 0) {
				gameObject.GetComponent<Image>().sprite = scoreOffImage;
			} else if(data.score[i] == 2) {
				gameObject.GetComponent<Image>().sprite = scoreDownImage;
			} else if (data.score[i] == 8) {
				gameObject.GetComponent<Image>().sprite = scoreUpImage;
			} else if (data.score[i] == 4 || data.score[i] == 6) {
				gameObject.GetComponent<Image>().sprite = scoreTurnImage;
			}
		}

		// ボタンを正しく設定する
		if(data.isMuted) {
			go.GetComponent<ListItemMemberRhythmController>().muteButtonOn.gameObject.SetActive(true);
			go.GetComponent<ListItemMemberRhythmController>().muteButtonOff.gameObject.SetActive(false);
		} else {
			go.GetComponent<ListItemMemberRhythmController>().muteButtonOn.gameObject.SetActive(false);
			go.GetComponent<ListItemMemberRhythmController>().muteButtonOff.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Redraws the row, records its id for the countdown, then passes the id to RecordManager.
	/// </summary>
	void TapRecoardButton(GameObject go)
	{
		string id = go.GetComponent<ListItemMemberRhythmController>().id;
		UpdateListItem(id);

		tappedButtonId = id;
		recordManager.tapRecordButton.OnNext(id);
	}

	/// <summary>
	/// Flips and saves isMuted before redrawing, so the redraw swaps which mute button is visible.
	/// </summary>
	void TapMuteButton(GameObject go)
	{
		string id = go.GetComponent<ListItemMemberRhythmController>().id;
		ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
		data.isMuted = !data.isMuted;
		SaveData.SetClass<ListItemData>(id, data);
		UpdateListItem(id);

		recordManager.tapMuteButton.OnNext(id);
	}

	/// <summary>
	/// Ids with no row are ignored.
	/// </summary>
	public void UpdateListItem(string id)
	{
		if(listDic.ContainsKey(id)) {
			StartCoroutine(DrawItemData(listDic[id]));
		}
	}

	/// <summary>
	/// Redraws every existing row from saved data without rebuilding the list.
	/// </summary>
	void UpdateExistList()
	{
		foreach(KeyValuePair<string, GameObject> item in listDic) {
			StartCoroutine(DrawItemData(item.Value));
		}
	}

	/// <summary>
	/// Sets every saved note to 0, the off value, and keeps the array length.
	/// </summary>
	void ClearScore(string id)
	{
		ListItemData data = SaveData.GetClass<ListItemData>(id, new ListItemData());
		for(int i = 0; i < data.score.Length; i++) {
			data.score[i] = 0;
		}
		SaveData.SetClass<ListItemData>(id, data);
	}

	/// <summary>
	/// Changes one note's sprite in place without reading saved data, using the same value mapping
	/// as DrawItemData; index must be below the row's note count.
	/// </summary>
	public void DrawScore(string id, int index, int direction)
	{
		if(direction == 0) {
			listDic[id].GetComponent<ListItemMemberRhythmController>().score.transform.GetChild(index).gameObject.GetComponent<Image>().sprite = scoreOffImage;
		} else if(direction == 2) {
			listDic[id].GetComponent<ListItemMemberRhythmController>().score.transform.GetChild(index).gameObject.GetComponent<Image>().sprite = scoreDownImage;
		} else if(direction == 8) {
			listDic[id].GetComponent<ListItemMemberRhythmController>().score.transform.GetChild(index).gameObject.GetComponent<Image>().sprite = scoreUpImage;
		} else if(direction == 4 || direction == 6) {
			listDic[id].GetComponent<ListItemMemberRhythmController>().score.transform.GetChild(index).gameObject.GetComponent<Image>().sprite = scoreTurnImage;
		}
	}
}
