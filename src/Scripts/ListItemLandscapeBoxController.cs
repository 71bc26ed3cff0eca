/*
 * Public fields that Unity serializes, for a list row's icon, texts, unlock, on and off buttons,
 * and two check images; there is no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemLandscapeBoxController : MonoBehaviour
{
	/// <summary>
	/// String key for the row; nothing in this class reads it.
	/// </summary>
	public string id;
	public Image icon;
	public Text listName;
	public Text cost;
	public Text animalText;
	public Text musicText;
	public Button unlockButton;
	public Button onButton;
	public Button offButton;
	public Image checkIconActive;
	public Image checkIconDisactive;
}
