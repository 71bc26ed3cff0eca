/*
 * Builds and animates a character picker popup that lists people and animals in four-column grids
 * and reports the chosen id through the playerChanged stream. Start loads parallel id, name and
 * sprite arrays from ResourceManager, and ShowCharacterSelect must come after Start because
 * DrawItemList reads them. Free, already purchased and level-unlocked animal ids are selected at
 * once. Other ids show a blocking cover and start a purchase that ends in SuccessPurchased or
 * FailedPurchased. Selecting moves the highlight border, publishes the id and closes the popup
 * shortly after.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
using TapticPlugin;

public class CharacterSelectController : MonoBehaviour
{

	public GameObject preCharacterItem;
	public GameObject subTitle;
	public GameObject popup;
	public GameObject content;
	public GameObject cover;
	private Sprite[] playerSprites;
	private Sprite[] memberSprites;
	private string[] playerNames;
	private string[] memberNames;
	private string[] playerId;
	private string[] playerIdPurchased;
	private string[] playerIdFree;
	private string[] memberId;

	public Button closeButton;

	public Subject<string> playerChanged = new Subject<string>();

	// Use this for initialization
	void Start ()
	{
		// The name and sprite arrays are filled index by index to match the id arrays, because
		// DrawItemList reads entry i of each together.
		ResourceManager rm = Camera.main.GetComponent<ResourceManager>();

		playerId = rm.GetIdPlayers();
		playerIdFree = rm.GetIdPlayersFree();
		playerIdPurchased = rm.GetIdPlayersPurchased();
		playerNames = rm.GetNamePlayers();
		playerSprites = rm.GetImagePlayers();
		memberId = rm.GetIdMembers();
		memberNames = new string[memberId.Length];
		memberSprites = new Sprite[memberId.Length];
		for (int i = 0; i < memberId.Length; i++)
		{
			memberNames[i] = rm.GetNameMemberDictionary()[memberId[i]];
			memberSprites[i] = rm.GetSpriteMemberDictionary()[memberId[i]];
		}
      
		closeButton.onClick.AddListener (() => {
			HideCharacterSelect ();
			TapticManager.Impact(ImpactFeedback.Light);
		});
	}

	public void ShowCharacterSelect()
	{
		// Hide tweens carry this object as their id, so killing them here keeps a pending hide
		// from disabling the canvas after it has just been shown again.
		DOTween.Kill(this);
		GetComponent<Canvas>().enabled = true;
		popup.GetComponent<RectTransform> ().localScale = Vector3.one *0.9f;
		GetComponent<CanvasGroup> ().alpha = 0f;
		DOTween.To (() => GetComponent<CanvasGroup> ().alpha,
			size => GetComponent<CanvasGroup> ().alpha = size,
			1.0f, 0.3f);
		DOTween.To (() => popup.GetComponent<RectTransform> ().localScale,
			size => popup.GetComponent<RectTransform> ().localScale = size,
			Vector3.one, 0.5f).SetEase (Ease.OutCubic);
		DrawItemList ();
	}

	public void HideCharacterSelect()
	{
		DOTween.To (() => GetComponent<CanvasGroup> ().alpha,
			size => GetComponent<CanvasGroup> ().alpha = size,
			0f, 0.3f).SetId (this);
		DOTween.To (() => popup.GetComponent<RectTransform> ().localScale,
			size => popup.GetComponent<RectTransform> ().localScale = size,
			Vector3.one*0.9f, 0.5f).SetEase (Ease.OutCubic).SetId (this).OnComplete (() => {
				GetComponent<Canvas>().enabled = false;
			});
	}

	private void DrawItemList()
	{
		// The list is rebuilt from scratch on each show, so old items and subtitles are destroyed
		// first.
		for (int i = 0; i < content.transform.childCount; i++)
		{
			Destroy(content.transform.GetChild(i).gameObject);
		}

		int playerLevel = SaveData.GetInt("playerLevel", 0);
		// This local holds the saved selection, defaulting to "boy", and it hides the field of the
		// same name, so the id array is reached through this.playerId.
		string playerId = SaveData.GetString("playerId", "boy");
	
		float itemHeight = 0;
		var peopleSubTitle = Instantiate (subTitle, content.transform);
		peopleSubTitle.GetComponent<RectTransform> ().anchoredPosition = new Vector3(12, 0, 0);
		peopleSubTitle.GetComponent<Text> ().text = LocalizationManager.instance.GetLocalizedValue("SUBTITLE_PEOPLE");

		var iap = Camera.main.GetComponent<GameManager>().iap;
		// Items sit in four columns with 4 units of spacing. With an item 80 wide, i = 5 gives
		// column 1 and row 1, so x = 8 + 1 * 84 = 92.
		for (int i = 0; i < this.playerId.Length; i ++) {
			GameObject playerItem = Instantiate (preCharacterItem, content.transform);
			var x = 8 + (i % 4) * (playerItem.GetComponent<RectTransform> ().sizeDelta.x + 4);
			var y = -26 - Mathf.Floor (i / 4) * (playerItem.GetComponent<RectTransform> ().sizeDelta.y + 4);
			playerItem.GetComponent<RectTransform> ().anchoredPosition = new Vector3(x, y, 0);

			playerItem.GetComponent<CharacterSelectorItem> ().id = this.playerId [i];
			playerItem.GetComponent<CharacterSelectorItem> ().thumbnail.sprite = playerSprites [i];
			string tempName = LocalizationManager.instance.GetLocalizedValue(playerNames [i]);
			// The label shows the store name if the id was bought, the price if it is a paid id
			// not yet bought, and otherwise the localized name with its first letter in upper
			// case.
			if (SaveData.GetList<string>("purchasedCharacter", new List<string>()).Contains(this.playerId [i]))
			{
				// Purchased Character - show as name
				playerItem.GetComponent<CharacterSelectorItem> ().label.text = iap.GetCharacterName(this.playerId[i]);

			}
			else if (playerIdPurchased.Contains(this.playerId[i]))
			{
				// Not Purchased Character - show as cost
				playerItem.GetComponent<CharacterSelectorItem> ().label.text = iap.GetCharacterCost(this.playerId[i]);
			}
			else
			{
				// Free Character - show as name
				playerItem.GetComponent<CharacterSelectorItem> ().label.text = tempName[0].ToString().ToUpper() + tempName.Substring(1);
			}

			playerItem.GetComponent<CharacterSelectorItem> ().selectedBorder.GetComponent<Canvas> ().enabled = this.playerId [i] == playerId;

			// playerItem is declared inside the loop, so each listener keeps its own item.
			playerItem.GetComponent<CharacterSelectorItem> ().button.onClick.AddListener (() => {
				TapItem (playerItem, iap);
				TapticManager.Impact(ImpactFeedback.Light);
				Camera.main.GetComponent<AudioManager>().PlayButtonOn();
			});
			// itemHeight keeps the bottom edge of the latest row, and the next section and the
			// content height are placed from it.
			itemHeight = y - (playerItem.GetComponent<RectTransform> ().sizeDelta.y + 4);
			
		}
		
		// A 12 unit gap is left above the animal subtitle, and the animal grid starts 26 below it.
		itemHeight -= 12;
		var animalSubTitle = Instantiate (subTitle, content.transform);
		animalSubTitle.GetComponent<RectTransform> ().anchoredPosition = new Vector3(12, itemHeight, 0);
		animalSubTitle.GetComponent<Text> ().text = LocalizationManager.instance.GetLocalizedValue("SUBTITLE_ANIMAL");

		var animalTop = itemHeight;
		for (int i = 0; i < memberId.Length; i ++) {
			GameObject playerItem = Instantiate(preCharacterItem, content.transform);
			var x = 8 + (i % 4) * (playerItem.GetComponent<RectTransform> ().sizeDelta.x + 4);
			var y = animalTop- 26 - Mathf.Floor (i / 4) * (playerItem.GetComponent<RectTransform> ().sizeDelta.y + 4);
			playerItem.GetComponent<RectTransform> ().anchoredPosition = new Vector3(x, y, 0);

			playerItem.GetComponent<CharacterSelectorItem> ().id = memberId[i];
			playerItem.GetComponent<CharacterSelectorItem> ().thumbnail.sprite = memberSprites[i];
			string tempName = LocalizationManager.instance.GetLocalizedValue(memberNames[i]);
			playerItem.GetComponent<CharacterSelectorItem> ().label.text = tempName[0].ToString().ToUpper() + tempName.Substring(1);

			// For a locked animal the thumbnail is dimmed and the button disabled. At index 7 the
			// required level is 10, so a playerLevel under 10 locks it and shows "Lv.11".
			if (playerLevel < GetAvailableLevel(i))
			{
				playerItem.GetComponent<CharacterSelectorItem> ().thumbnail.color = new Color(1f, 1f, 1f, 0.2f);
				playerItem.GetComponent<CharacterSelectorItem> ().label.text = String.Format("Lv.{0}", GetAvailableLevel(i) + 1);
				playerItem.GetComponent<CharacterSelectorItem> ().button.interactable = false;
			}

			playerItem.GetComponent<CharacterSelectorItem> ().selectedBorder.GetComponent<Canvas> ().enabled = memberId [i] == playerId;
			
			playerItem.GetComponent<CharacterSelectorItem> ().button.onClick.AddListener (() => {
				TapItem(playerItem, iap);
				TapticManager.Impact(ImpactFeedback.Light);
				Camera.main.GetComponent<AudioManager>().PlayButtonOn();
			});
			itemHeight = y - (playerItem.GetComponent<RectTransform> ().sizeDelta.y + 4);
		}
		
		// The content keeps its current width, and its height becomes the distance down to the
		// last row's bottom, which is itemHeight negated.
		var height = content.GetComponent<RectTransform> ().sizeDelta.x;
		content.GetComponent<RectTransform> ().sizeDelta = new Vector2( height, itemHeight * -1);
	}

	private void TapItem(GameObject go, InAppPurchase iap)
	{
		string id = go.GetComponent<CharacterSelectorItem> ().id;
		// All animal ids count as usable here, because locked animals already have their buttons
		// disabled.
		if (playerIdFree.Contains(id) ||
			SaveData.GetList<string>("purchasedCharacter", new List<string>()).Contains(id) ||
			memberId.Contains(id))
		{
			// Character ready to use
			SelectCharacter(id);
			
		}
		else
		{
			// The cover blocks input while the purchase runs, and it stays on until
			// SuccessPurchased or FailedPurchased turns it off.
			cover.GetComponent<Canvas> ().enabled = true;
			iap.PurchaseCharacter(id, this);
		}

	}

	public void SuccessPurchased(string id)
	{
		// Successfully Purchased
		List<string> list = SaveData.GetList<string> ("purchasedCharacter", new List<string> ());
		// The id is added without checking whether it is already in the list.
		list.Add (id);
		SaveData.SetList<string> ("purchasedCharacter", list);
		SelectCharacter (id);
		cover.GetComponent<Canvas> ().enabled = false;
	}
	public void FailedPurchased()
	{
		Debug.Log("Fail Purchased Character");
		cover.GetComponent<Canvas> ().enabled = false;
	}



	

	private void SelectCharacter(string id)
	{
		for (int i = 0; i < content.transform.childCount; i ++)
		{
			// Children without a CharacterSelectorItem are skipped, so only item borders are
			// changed.
			if (content.transform.GetChild (i).GetComponent<CharacterSelectorItem> () != null) {
				bool isSelected = content.transform.GetChild (i).GetComponent<CharacterSelectorItem> ().id == id;
				content.transform.GetChild (i).GetComponent<CharacterSelectorItem> ().selectedBorder.GetComponent<Canvas> ().enabled = isSelected;
			}
		}

		playerChanged.OnNext (id);
		// The short delay lets the new border show before the popup closes.
		StartCoroutine (DelayClose());
	}

	private IEnumerator DelayClose()
	{
		yield return new WaitForSeconds (0.1f);
		HideCharacterSelect ();
	}
    
	/// <summary>
	/// Animal indices unlock in groups of six: 0–5 at level 4, 6–11 at 10, 12–17 at 17, 18–23 at 25
	/// and 24–29 at 30. Index 30 or higher returns 0, which never locks against a non-negative
	/// level.
	/// </summary>
	private int GetAvailableLevel(int index)
	{
		int level = 0;
		if (index < 6)
		{
			level = 4;
		}
		else if (index < 12)
		{
			level = 10;
		}
		else if (index < 18)
		{
			level = 17;
		}
		else if (index < 24)
		{
			level = 25;
		}
		else if (index < 30)
		{
			level = 30;
		}

		return level;
	}
}
