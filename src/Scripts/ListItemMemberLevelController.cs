/*
 * Public fields for a list row showing name, power, level and cost, with one up button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemMemberLevelController : MonoBehaviour {
	public string id;
	public Image icon;
	public Text listName;
	public Text power;
	public Text level;
	public Text cost;
	public Button upButton;
}
